using System;
using System.Threading.Tasks;
using Evtero.Ext;
using Slots.Common.Config;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Chase.Factory
{
    /// <summary>
    /// The chase that the dynamic config's challenges section names (challenges:chase, the running
    /// chase's text form; challenges:finished_chase, the chase whose summary is due; keys invented,
    /// none set is no chase). The config is read once at the start, so the chase is prepared as soon
    /// as it is made.
    /// </summary>
    public class ChaseAvailabilityProvider : IChaseAvailabilityProvider
    {
        private readonly ChaseType _currentChase;
        private readonly ChaseType _finishedChase;

        public ChaseAvailabilityProvider(IDynamicConfig dynamicConfig)
        {
            _currentChase = dynamicConfig.GetValueSafe<string>("challenges:chase").ParseValuedEnum(ChaseType.None);
            _finishedChase = dynamicConfig.GetValueSafe<string>("challenges:finished_chase").ParseValuedEnum(ChaseType.None);
        }

        /// <summary>
        /// Never raised: the chase is known from the start (ChaseReady says whether one runs).
        /// </summary>
        public event Action ChasePrepared;

        public ChaseType GetCurrentChase() => _currentChase;

        public ChaseType GetFinishedChase() => _finishedChase;

        public bool ChaseWithProgress() => _currentChase != ChaseType.None;

        /// <summary>
        /// The inbox shows the finished chase's summary.
        /// </summary>
        public bool ShowInboxChallenge() => _finishedChase != ChaseType.None;

        public bool ChaseReady() => _currentChase != ChaseType.None;

        public Task<bool> ChaseSummaryReady() => Task.FromResult(_finishedChase != ChaseType.None);
    }
}
