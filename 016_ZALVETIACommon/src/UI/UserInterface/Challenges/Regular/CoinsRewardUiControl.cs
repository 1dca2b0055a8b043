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
    /// The reward row's coins amount, in the look the scene's name gives (CoinsNumber in an active challenge, CoinsBalans in a completed one).
    /// </summary>
    [SceneResource("Challenges/ChallengesCenter/Rewards/{0}.object")]
    public class CoinsRewardUiControl : LayoutElementUiControl
    {
        public BitmapTextNode CoinsNumber { get; private set; }

        public CoinsRewardUiControl(AbstractNode root)
            : base(root)
        {
        }

        protected override void InitializeComponents()
        {
            CoinsNumber = _sceneObject.FindById<BitmapTextNode>("CoinsNumber");
        }
    }
}
