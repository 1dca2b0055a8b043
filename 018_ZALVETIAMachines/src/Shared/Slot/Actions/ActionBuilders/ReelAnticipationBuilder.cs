using System.Threading;
using ZALVETIA.Machines.Shared.Slot.Anticipation;
using ZALVETIA.Machines.Slot.Actions;

namespace ZALVETIA.Machines.Shared.Slot.Actions.ActionBuilders
{
    /// <summary>
    /// Builds a reel's anticipation controller: the reel and its kind of build given first, the anticipation provider
    /// and the stage's cancellation after.
    /// </summary>
    public class ReelAnticipationBuilder : ActionBuilder<ReelAnticipationBuilder>
    {
        private readonly int _reelIndex;
        private IAnticipationProvider _anticipationProvider;
        private CancellationToken _token;

        public ReelAnticipationBuilder(int reelIndex, BuildType buildType) : base(buildType)
        {
            _reelIndex = reelIndex;
        }

        public ReelAnticipationBuilder Initialize(IAnticipationProvider anticipationProvider, CancellationToken token)
        {
            _anticipationProvider = anticipationProvider;
            _token = token;
            return this;
        }

        public ReelAnticipatorController GetBuiltController()
        {
            return new ReelAnticipatorController(_reelIndex, _anticipationProvider, _token);
        }
    }
}
