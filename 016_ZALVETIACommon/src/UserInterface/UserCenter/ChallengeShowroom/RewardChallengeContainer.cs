/*
 * Adds to the challenge container a reward navigation executor, whose four navigation states
 * DisableNavigation switches off, and an IsShown check on the challenge panel's state machine.
 */
using System.Linq;
using ZALVETIA.Common.UserInterface.Widgets.SwipeTable;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    public abstract class RewardChallengeContainer : ChallengeContainer, IRewardChallengeContainer
    {
        private INavigationAndLoadingControl _rewardNavigationExecutor;

        public abstract int CountAchievedRewards { get; }

        /// <summary>
        /// True only while a state with id 'show' is among the active states.
        /// </summary>
        public bool IsShown
        {
            get { return _challengeContainer.StateMachine.GetActiveStates().Any(state => state.Id == "show"); }
        }

        protected RewardChallengeContainer(AbstractNode rootNode)
           : base(rootNode)
        {
        }

        public virtual void Initialize(INavigationAndLoadingControl rewardNavigationExecutor)
        {
            _rewardNavigationExecutor = rewardNavigationExecutor;
        }

        /// <summary>
        /// Requires Initialize first, since it calls through the stored executor.
        /// </summary>
        public virtual void DisableNavigation()
        {
            _rewardNavigationExecutor.SetNextState(false);
            _rewardNavigationExecutor.SetPreviousState(false);
            _rewardNavigationExecutor.SetLastState(false);
            _rewardNavigationExecutor.SetFirstState(false);
        }
    }
}
