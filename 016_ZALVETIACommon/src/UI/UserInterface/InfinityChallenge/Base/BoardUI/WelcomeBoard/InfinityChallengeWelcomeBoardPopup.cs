/*
 * Drives the Infinity Challenge welcome popup: InitializeComponents resolves every scene node by
 * id, InitializeDynamicAssets fills the background, logo and two texts from downloaded assets, and
 * InitializeData writes the board name and coin reward and picks visual states. Visual changes are
 * made by sending named events to the state machines of the root, skip-card bar, reward line and
 * buttons. The OK button, wired in OnInitialize, closes the popup with Unit.Nothing as its result.
 * Node fields stay null until InitializeComponents runs, so the data and asset setters depend on
 * it having completed.
 */
using Evtero.Utils;
namespace ZALVETIA.Common.UI.UserInterface.InfinityChallenge.Base.BoardUI.WelcomeBoard
{
    using ZALVETIA.Common.Model.Challenges.Infinity;
    using ZALVETIA.Common.UserInterface.Popups;
    using Evtero;
    using Evtero.Ext;
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Widgets;
    using Slots.Common.Models;
    using Slots.Common.Scene.Resources;
    using System.Threading.Tasks;

    [SceneResource("InfinityCommon/WelcomePopup/sceneWelcomePopup.object", SceneAspect.Resolution)]
    public class InfinityChallengeWelcomeBoardPopup :
        PopupV3<Unit>, IInfinityChallengeWelcomeBoardPopup 
    {
        /// <summary>
        /// Root control whose state machine takes the show and hide events; every other node is
        /// looked up beneath it or beneath one of its children.
        /// </summary>
        protected ControlNode _sceneWelcomePopupRoot;
        protected ContainerNode _bgHolder;
        protected ContainerNode _logoHolder;
        protected ControlNode _skipCardBar;
        protected ButtonNode _okBtn;
        protected ControlNode _rewardLine;
        protected LayeredBitmap2TextNode _secondLineTxt;
        protected BitmapTextNode _boardNameTxt;
        protected ButtonNode _closeBtn;
        protected ContainerNode _skipParticlesStartHolder;
        protected BitmapTextNode _okBtnTxt;
        protected ContainerNode _benefits;
        protected ContainerNode _noBenefits;
        /// <summary>
        /// Found inside _benefits, so it belongs to the benefit variant of the reward line.
        /// </summary>
        protected ContainerNode _benefitHolder;
        /// <summary>
        /// Both reward texts share the scene id rewardTxt and are told apart only by the parent
        /// searched, _benefits or _noBenefits.
        /// </summary>
        protected BitmapTextNode _benefitsrewardTxt;
        protected BitmapTextNode _noBenefitsrewardTxt;

        public override OrientationInPortrait OrientationInPortrait => OrientationInPortrait.Landscape;

        /// <summary>
        /// Exposes the benefit slot to callers; it is null until InitializeComponents has run.
        /// </summary>
        public ContainerNode BenefitHolder => _benefitHolder;


        public InfinityChallengeWelcomeBoardPopup(ContainerNode node) : base(node)
        {
        }

        public void InitializeDynamicAssets(WelcomeBoardDynamicAssets assets)
        {
            // With no assets, the background, logo and both texts keep whatever the scene already
            // shows.
            if (assets == null) { return; }

            assets.SetSingleChild(assets.PopupBackground, _bgHolder);
            assets.SetSingleChild(assets.PopupLogo, _logoHolder);
            // The welcome and button texts are written straight from the asset strings, with no
            // fallback applied here.
            _secondLineTxt.TextRenderer.Text = assets.WelcomeText;
            _okBtnTxt.TextRenderer.Text = assets.WelcomeButtonText;
        }

        //<<<-- mono block of userCode : "InfinityChallengeBoardWelcomePopup" ->>>
        public override bool OnNavigateBack()
        {
            // Every back-navigation request gets true, whatever the popup is showing.
            return true;
        }

        /// <summary>
        /// The name of the static class containing all states of the `SceneWelcomePopupRoot` StateMachine.
        /// </summary>
        public static class States
        {
            /// <summary>
            /// The `show` state.
            /// </summary>
            public const string Show = "show";
            /// <summary>
            /// The `hide` state.
            /// </summary>
            public const string Hide = "hide";
            /// <summary>
            /// The `off` state.
            /// </summary>
            public const string Off = "off";
            /// <summary>
            /// The `on` state.
            /// </summary>
            public const string On = "on";
            /// <summary>
            /// The `up` state.
            /// </summary>
            public const string Up = "up";
            /// <summary>
            /// The `benefit` state.
            /// </summary>
            public const string Benefit = "benefit";
            /// <summary>
            /// The `no_benefit` state.
            /// </summary>
            public const string NoBenefit = "no_benefit";
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // This lambda is the only click handler attached in this class; it passes Unit.Nothing
            // because the popup's result type is Unit.
            _okBtn.Clicked += () => Close(Unit.Nothing);
        }

        public void InitializeData(BoardReward reward, InfinityChallengeBoardType type)
        {
            SetCurrentBoardState(type);
            // A skip-card count of zero or below sends no event, so the bar stays in whatever
            // state it already has; a count of 1 or more sends on.
            if (reward.SkipCardsCount > 0)
            {
                SkipCardBar_On();
            }
            // BenefitType.Unknown puts the coins into the no-benefit text and switches the line to
            // no_benefit; any other benefit type fills the benefit text and switches to benefit,
            // so only the text inside the chosen variant is written.
            if (reward.BenefitType == BenefitType.Unknown)
            {
                RewardLine_NoBenefit();
                _noBenefitsrewardTxt.TextLineRenderer.Text = reward.Coins.ToCommaSeparatedString();
            }
            else
            {
                _benefitsrewardTxt.TextLineRenderer.Text = reward.Coins.ToCommaSeparatedString();
                RewardLine_Benefit();
            }
        }

        private void SetCurrentBoardState(InfinityChallengeBoardType type)
        {
            // The board label is the type's String() form in upper case; ToUpper without arguments
            // uses the current culture.
            _boardNameTxt.TextRenderer.Text = type.String().ToUpper();
        }
        //<<<-- mono block of userCode end -->>>
        public void SceneWelcomePopupRoot_Show()
        {
            // The literal event names here and below match the States constants, so renaming a
            // state means changing both places.
            _sceneWelcomePopupRoot.StateMachine.SendEvent("show");
        }

        public void SceneWelcomePopupRoot_Hide()
        {
            _sceneWelcomePopupRoot.StateMachine.SendEvent("hide");
        }

        public void SkipCardBar_Off()
        {
            _skipCardBar.StateMachine.SendEvent("off");
        }
        public void SkipCardBar_On()
        {
            _skipCardBar.StateMachine.SendEvent("on");
        }



        public void SkipCardBar_Hide()
        {
            _skipCardBar.StateMachine.SendEvent("hide");
        }

        public void OkBtn_Up()
        {
            _okBtn.StateMachine.SendEvent("up");
        }


        public void RewardLine_Benefit()
        {
            _rewardLine.StateMachine.SendEvent("benefit");
        }

        public void RewardLine_NoBenefit()
        {
            _rewardLine.StateMachine.SendEvent("no_benefit");
        }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent("up");
        }

        protected override void InitializeComponents()
        {
            // Parents are resolved before their children because child lookups search under the
            // parent node, and base.InitializeComponents runs only after every field is set.
            _sceneWelcomePopupRoot = _sceneObject.FindById<ControlNode>("sceneWelcomePopupRoot");
            _bgHolder = _sceneWelcomePopupRoot.FindById<ContainerNode>("bgHolder");
            _logoHolder = _sceneWelcomePopupRoot.FindById<ContainerNode>("logoHolder");
            _skipCardBar = _sceneWelcomePopupRoot.FindById<ControlNode>("skipCardBar");
            _okBtn = _sceneWelcomePopupRoot.FindById<ButtonNode>("OkBtn");
            _rewardLine = _sceneWelcomePopupRoot.FindById<ControlNode>("rewardLine");
            _secondLineTxt = _sceneWelcomePopupRoot.FindById<LayeredBitmap2TextNode>("secondLineTxt");
            _boardNameTxt = _sceneWelcomePopupRoot.FindById<BitmapTextNode>("boardNameTxt");
            _closeBtn = _sceneWelcomePopupRoot.FindById<ButtonNode>("CloseBtn");
            _skipParticlesStartHolder = _skipCardBar.FindById<ContainerNode>("skipParticlesStartHolder");
            _okBtnTxt = _okBtn.FindById<BitmapTextNode>("OkBtnTxt");
            _benefits = _rewardLine.FindById<ContainerNode>("benefits");
            _noBenefits = _rewardLine.FindById<ContainerNode>("noBenefits");
            _benefitHolder = _benefits.FindById<ContainerNode>("benefitHolder");
            _benefitsrewardTxt = _benefits.FindById<BitmapTextNode>("rewardTxt");
            _noBenefitsrewardTxt = _noBenefits.FindById<BitmapTextNode>("rewardTxt");
            base.InitializeComponents();
        }
    }
}
