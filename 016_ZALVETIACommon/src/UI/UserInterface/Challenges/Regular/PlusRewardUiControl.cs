using System;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using ZALVETIA.Common.UserInterface.LotteryTickets.Models;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.Regular
{
    /// <summary>
    /// The plus sign between two rewards of the reward row.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/plusReward.object")]
    public class PlusRewardUiControl : LayoutElementUiControl
    {
        private ControlNode _plusStates;

        /// <summary>
        /// The sign as a completed challenge's row shows it.
        /// </summary>
        public void PlusStates_ChallengeEnd()
        {
            _plusStates.StateMachine.SendEvent("challenge_end");
        }

        public PlusRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            _plusStates = _sceneObject.FindById<ControlNode>("PlusStates");
        }
    }
}
