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
    /// The reward row's crowns (the bar's benefit): their amount, locked behind the next milestone's multiplier once the bar's round is complete.
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/crownReward.object")]
    public class CrownRewardUiControl : LayoutElementUiControl
    {
        private BitmapTextNode _amount;
        private BitmapTextNode _multiplier;
        private ControlNode _lockStates;

        /// <summary>
        /// The holder of the crowns' benefit icon.
        /// </summary>
        public ContainerNode CrownItemHolder { get; private set; }

        public void SetCrownAmount(int amount)
        {
            _amount.TextRenderer.Text = amount.ToString();
        }

        /// <summary>
        /// Locked, with the multiplier that unlocks it (2 reads "x2").
        /// </summary>
        public void LockForNextMilestone(double nextMilestoneMultiplier)
        {
            _multiplier.TextRenderer.Text = "x" + nextMilestoneMultiplier.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _lockStates.StateMachine.SendEvent("locked");
        }

        public CrownRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            CrownItemHolder = _sceneObject.FindById<ContainerNode>("CrownItemHolder");
            _amount = _sceneObject.FindById<BitmapTextNode>("Amount");
            _multiplier = _sceneObject.FindById<BitmapTextNode>("Multiplier");
            _lockStates = _sceneObject.FindById<ControlNode>("LockStates");
        }
    }
}
