/*
 * Fills the infinity challenge end-summary popup with the completed mission count, the reward
 * count and the total coins won, and gives sequences one method per state-machine event for the
 * popup root, its six location markers, the close button and the benefit pack.
 * InitializeComponents looks up every node by id beneath the popup root, so it has to run before
 * InitializeData or any event method touches those fields. Each event method sends a fixed literal
 * string, and the States constants hold the same names, so renaming a scene state means changing
 * both.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Common.Model.Challenges.Infinity;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.Benefits;
using ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.EndSummary;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common;
using Slots.Common.Screen;
using Slots.Common.Scene.Resources;
using Unit = Evtero.Unit;

namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.InfinityGame.EndSummary
{
    /// <summary>
    /// The scene object named here supplies the node tree that InitializeComponents searches by id,
    /// and the ids used there must exist in it.
    /// </summary>
    [SceneResource("InfinityChallengeEndSummary/CakeInfinityEndSummaryPopup/sceneEndSummaryPopup.object", SceneAspect.Default)]
    public class InfinityChallengeEndSummaryPopup : PopupV3Layout<Unit>, IInfinityChallengeEndSummaryPopup
    {
        /// <summary>
        /// These are the event names the scene state machines react to. The methods below send
        /// identical literals rather than these constants.
        /// </summary>
        public static class States
        {
            public const string Show = "show";

            public const string Hide = "hide";

            public const string Off = "off";

            public const string On = "on";

            public const string Up = "up";

            public const string Benefit0 = "benefit_0";

            public const string Benefit1 = "benefit_1";

            public const string Benefit2 = "benefit_2";

            public const string Benefit3 = "benefit_3";

            public const string Benefit4 = "benefit_4";

            public const string Benefit5 = "benefit_5";

            public const string Benefit6 = "benefit_6";
        }

        /// <summary>
        /// The popup asks for landscape layout even when the device is held in portrait.
        /// </summary>
        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        private readonly IUiControlFactory _uiControlFactory;
        private readonly System.Collections.Generic.List<CollectiblesBenefitUiControl> _potsInHolders = new System.Collections.Generic.List<CollectiblesBenefitUiControl>();

        #region Nodes

        /// <summary>
        /// This is the root control of the popup. Every other node field is found by searching
        /// beneath it, or beneath _benefitPack.
        /// </summary>
        protected ControlNode _puzzleInfinityEndSummaryPopup;
        protected BitmapTextNode _missionsValueTxt;
        protected BitmapTextNode _rewardsValueTxt;
        protected ControlNode _location_6;
        protected ControlNode _location_5;
        protected ControlNode _location_3;
        protected ControlNode _location_4;
        protected ControlNode _location_2;
        protected ControlNode _location_1;
        protected ButtonNode _closeBtn;
        protected BitmapTextNode _totalRewardTxt;
        protected ControlNode _benefitPack;
        /// <summary>
        /// There are six holder containers, benefitHolder0 to benefitHolder5, and all of them are
        /// found inside _benefitPack rather than directly under the root.
        /// </summary>
        protected ContainerNode _benefitHolder0;
        protected ContainerNode _benefitHolder1;
        protected ContainerNode _benefitHolder2;
        protected ContainerNode _benefitHolder3;
        protected ContainerNode _benefitHolder4;
        protected ContainerNode _benefitHolder5;

        #endregion

        public InfinityChallengeEndSummaryPopup(ContainerNode node, IUiControlFactory uiControlFactory)
            : base(node)
        {
            _uiControlFactory = uiControlFactory;
        }

        /// <summary>
        /// Writes the two counts through their ToString output and the coin total through
        /// RenderPrize, then awaits the holder setup. Because the method is async void, a caller
        /// gets control back without waiting for that step.
        /// </summary>
        public async void InitializeData(SummaryInfo summaryInfo)
        {
            _missionsValueTxt.TextRenderer.Text = summaryInfo.CompletedMissions.ToString();
            _rewardsValueTxt.TextRenderer.Text = summaryInfo.RewardsCount.ToString();
            RenderPrize(summaryInfo.TotalCoinsWon);
            await SetUpPotsToHolders(summaryInfo);
        }

        private Task SetUpPotsToHolders(SummaryInfo summaryInfo)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// Formats the total with the ToCommaSeparatedString extension from the imported
        /// namespaces. The text node keeps whatever string was set last.
        /// </summary>
        private void RenderPrize(double totalCoinsWon)
        {
            _totalRewardTxt.TextRenderer.Text = totalCoinsWon.ToCommaSeparatedString();
        }

        /// <summary>
        /// Sends "show" to the popup root state machine. The scene's own transitions decide what
        /// that shows.
        /// </summary>
        public void PuzzleInfinityEndSummaryPopup_Show()
        {
            _puzzleInfinityEndSummaryPopup.StateMachine.SendEvent("show");
        }

        /// <summary>
        /// Sends "hide" to the same root state machine that PuzzleInfinityEndSummaryPopup_Show
        /// drives.
        /// </summary>
        public void PuzzleInfinityEndSummaryPopup_Hide()
        {
            _puzzleInfinityEndSummaryPopup.StateMachine.SendEvent("hide");
        }

        /// <summary>
        /// Each LocationN_Off and LocationN_On pair sends "off" or "on" to the separate marker node
        /// with id location_N, so one marker changes without affecting the others.
        /// </summary>
        public void Location6_Off()
        {
            _location_6.StateMachine.SendEvent("off");
        }

        public void Location6_On()
        {
            _location_6.StateMachine.SendEvent("on");
        }

        public void Location5_Off()
        {
            _location_5.StateMachine.SendEvent("off");
        }

        public void Location5_On()
        {
            _location_5.StateMachine.SendEvent("on");
        }

        public void Location3_Off()
        {
            _location_3.StateMachine.SendEvent("off");
        }

        public void Location3_On()
        {
            _location_3.StateMachine.SendEvent("on");
        }

        public void Location4_Off()
        {
            _location_4.StateMachine.SendEvent("off");
        }

        public void Location4_On()
        {
            _location_4.StateMachine.SendEvent("on");
        }

        public void Location2_Off()
        {
            _location_2.StateMachine.SendEvent("off");
        }

        public void Location2_On()
        {
            _location_2.StateMachine.SendEvent("on");
        }

        public void Location1_Off()
        {
            _location_1.StateMachine.SendEvent("off");
        }

        public void Location1_On()
        {
            _location_1.StateMachine.SendEvent("on");
        }

        /// <summary>
        /// Sends "up" to the close button's state machine only. It does not hide the popup by
        /// itself.
        /// </summary>
        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        /// <summary>
        /// The BenefitPack_BenefitN methods send benefit_0 through benefit_6 to the single
        /// _benefitPack state machine. Unlike the location methods, they pick among states of one
        /// node instead of toggling separate nodes.
        /// </summary>
        public void BenefitPack_Benefit0()
        {
            _benefitPack.StateMachine.SendEvent("benefit_0");
        }

        public void BenefitPack_Benefit1()
        {
            _benefitPack.StateMachine.SendEvent("benefit_1");
        }

        public void BenefitPack_Benefit2()
        {
            _benefitPack.StateMachine.SendEvent("benefit_2");
        }

        public void BenefitPack_Benefit3()
        {
            _benefitPack.StateMachine.SendEvent("benefit_3");
        }

        public void BenefitPack_Benefit4()
        {
            _benefitPack.StateMachine.SendEvent("benefit_4");
        }

        public void BenefitPack_Benefit5()
        {
            _benefitPack.StateMachine.SendEvent("benefit_5");
        }

        public void BenefitPack_Benefit6()
        {
            _benefitPack.StateMachine.SendEvent("benefit_6");
        }

        /// <summary>
        /// Resolves the root first from _sceneObject, then finds the text, location, button and
        /// pack nodes under it. The benefit holders are found under _benefitPack, so the pack
        /// lookup must come before them.
        /// </summary>
        protected override void InitializeComponents()
        {
            _puzzleInfinityEndSummaryPopup = _sceneObject.FindById<ControlNode>("PuzzleInfinityEndSummaryPopup");
            _missionsValueTxt = _puzzleInfinityEndSummaryPopup.FindById<BitmapTextNode>("missionsValueTxt");
            _rewardsValueTxt = _puzzleInfinityEndSummaryPopup.FindById<BitmapTextNode>("rewardsValueTxt");
            _location_6 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_6");
            _location_5 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_5");
            _location_3 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_3");
            _location_4 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_4");
            _location_2 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_2");
            _location_1 = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("location_1");
            _closeBtn = _puzzleInfinityEndSummaryPopup.FindById<ButtonNode>("CloseBtn");
            _totalRewardTxt = _puzzleInfinityEndSummaryPopup.FindById<BitmapTextNode>("totalRewardTxt");
            _benefitPack = _puzzleInfinityEndSummaryPopup.FindById<ControlNode>("benefitPack");
            _benefitHolder0 = _benefitPack.FindById<ContainerNode>("benefitHolder0");
            _benefitHolder1 = _benefitPack.FindById<ContainerNode>("benefitHolder1");
            _benefitHolder2 = _benefitPack.FindById<ContainerNode>("benefitHolder2");
            _benefitHolder3 = _benefitPack.FindById<ContainerNode>("benefitHolder3");
            _benefitHolder4 = _benefitPack.FindById<ContainerNode>("benefitHolder4");
            _benefitHolder5 = _benefitPack.FindById<ContainerNode>("benefitHolder5");

            // The base call comes last, so all node fields are already assigned when it runs.
            base.InitializeComponents();
        }
    }
}
