/*
 * Shows a single message in place of year groups, with all reward navigation turned off.
 */
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.Messages
{
    public class MessageChallengeContainer : RewardChallengeContainer
    {
        private IContainerRoot _message;
        private int _countAchievedRewards;

        public override int CountAchievedRewards
        {
            get { return _countAchievedRewards; }
        }

        public MessageChallengeContainer(AbstractNode rootNode) 
            : base(rootNode)
        {
        }

        /// <summary>
        /// Parents the message root under the group holder and stores messageKind as the value
        /// returned by CountAchievedRewards.
        /// </summary>
        public void PostInitialize(IContainerRoot message, int messageKind)
        {
            _message = message;
            _countAchievedRewards = messageKind;

            _groupHolder.AddChild(_message.Root);
        }

        public override void Initialize(INavigationAndLoadingControl rewardNavigationExecutor)
        {
            base.Initialize(rewardNavigationExecutor);

            // Navigation is disabled right after the executor is stored, so all four reward
            // navigation states start off.
            DisableNavigation();
        }

        #region Overrides of DisposableBase

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Disposes the message from PostInitialize, which must have run.
                _message.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
