/*
 * Binds the challenge showroom scene's nodes to fields and forwards named events to the state
 * machines of the challenge panel, the reward info panel and the two year-step buttons.
 * InitializeComponents resolves every node before base initialization runs. OnInitialize then
 * hides the year picker and the shadow, so a derived class that wants the picker must unhide it
 * after calling the base. The States constants list the event names that the forwarding methods
 * send.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using Evtero.Fsm;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom
{
    [SceneResource("ChallengeShowroom/ShowroomPopup/ChallengeScene.object")]
    public class ChallengeContainer : UiControl, IChallengeContainer
    {
        /// <summary>
        /// Lookup parent for the group holder, reward info and shadow, so it must be resolved first
        /// in InitializeComponents.
        /// </summary>
        protected ControlNode _challengeContainer;
        protected ControlNode _yearPicker;

        protected ControlNode _swipeTooltipHolder;
        protected RenderStatesNode _groupHolder;
        protected ControlNode _rewardInfo;
        protected ContainerNode _shadow;

        protected ButtonNode _yearDown;
        protected ButtonNode _yearUp;
        protected ControlNode _yearHolder;
        protected BitmapTextNode _rewardCoins;
        protected BitmapTextNode _rewardDate;

        public ChallengeContainer(AbstractNode rootNode) 
            : base(rootNode)
        {
        }

        #region Overrides of UiControl

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Hidden by default; the year-grouped subclass makes the picker visible again in its
            // own OnInitialize.
            _yearPicker.Hidden = true;
            _shadow.Hidden = true;
        }

        #endregion

        /// <summary>
        /// Each of these one-line methods sends a fixed event to one node's state machine; the
        /// strings match the States constants.
        /// </summary>
        public void ChallengeContainer_Init() { _challengeContainer.StateMachine.SendEvent("init"); }
        public void ChallengeContainer_Show() { _challengeContainer.StateMachine.SendEvent("show"); }
        public void ChallengeContainer_Hide() { _challengeContainer.StateMachine.SendEvent("hide"); }
        public void RewardInfo_InitReward() { _rewardInfo.StateMachine.SendEvent("init_reward"); }
        public void RewardInfo_ShowReward(){ _rewardInfo.StateMachine.SendEvent("show_reward"); }
        public void RewardInfo_HideReward() { _rewardInfo.StateMachine.SendEvent("hide_reward"); }
        public void YearDown_Dis() { _yearDown.StateMachine.SendEvent("dis"); }
        public void YearDown_Up() { _yearDown.StateMachine.SendEvent("up"); }
        public void YearUp_Dis() { _yearUp.StateMachine.SendEvent("dis"); }
        public void YearUp_Up() { _yearUp.StateMachine.SendEvent("up"); }

        protected override void InitializeComponents()
        {
            // Lookups run parent first: the challenge container and year picker are searched from
            // the scene root, the next nodes inside them, and the coin and date texts inside
            // RewardInfo. Moving a child lookup above its parent's would call FindById on a null
            // field.
            _challengeContainer = _sceneObject.FindById<ControlNode>("ChallengeContainer");
            _yearPicker = _sceneObject.FindById<ControlNode>("YearPicker");

            _swipeTooltipHolder = _sceneObject.FindById<ControlNode>("SwipeTooltipHolder");
            _groupHolder = _challengeContainer.FindById<RenderStatesNode>("GroupHolder");
            _rewardInfo = _challengeContainer.FindById<ControlNode>("RewardInfo");
            _shadow = _challengeContainer.FindById<ContainerNode>("shadow");

            _yearDown = _yearPicker.FindById<ButtonNode>("YearDown");
            _yearUp = _yearPicker.FindById<ButtonNode>("YearUp");
            _yearHolder = _yearPicker.FindById<ControlNode>("YearHolder");
            _rewardCoins = _rewardInfo.FindById<BitmapTextNode>("RewardCoins");
            _rewardDate = _rewardInfo.FindById<BitmapTextNode>("RewardDate");

            // Base initialization runs only after every field is assigned.
            base.InitializeComponents();
        }

        public static class States
        {
            public const string Init = "init";
            public const string Show = "show";
            public const string Hide = "hide";

            public const string InitReward = "init_reward";
            public const string ShowReward = "show_reward";
            public const string HideReward = "hide_reward";

            public const string Dis = "dis";
            public const string Up = "up";
        }
    }
}
