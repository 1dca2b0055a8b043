/*
 * Loads the congratulation popup from its scene resource and pulls its child nodes out by id.
 * Initialization then makes the x button close the popup. Small helpers drive the button state
 * machines by sending named events.
 */
using ZALVETIA.Common.Model.Challenges;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using JetBrains.Annotations;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    [SceneResource(
        "AztecDig/AztecDigCongratulationPopUp/congratulationsPopup.object",
        SceneAspect.HeroProduction)]
    public class AztecDigChaseCongratulationPopup :
        PopupV3<bool>, IChallengeChaseSummaryPopup
    {
        protected ContainerNode _popup;
        protected ControlNode _particlesState;
        protected SpriteNode _title;
        protected ButtonNode _closeBtn;
        protected ButtonNode _xBtn;
        protected ContainerNode _popup_bounds;

        public AztecDigChaseCongratulationPopup(ContainerNode root) : base(root)
        {
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // This line relies on _xBtn having already been found by InitializeComponents;
            // otherwise the subscription dereferences null.
            _xBtn.Clicked += Close;
        }

        public void InitializeData([NotNull] ChallengeSummary summary)
        { }

        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }

        public void XBtn_Up()
        {
            _xBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // Every later lookup searches under _popup, so this node must be resolved first.
            _popup = _sceneObject.FindById<ContainerNode>("popup");
            _particlesState = _popup.FindById<ControlNode>("particlesState");
            _title = _popup.FindById<SpriteNode>("title");
            _closeBtn = _popup.FindById<ButtonNode>("CloseBtn");
            _xBtn = _popup.FindById<ButtonNode>("xBtn");
            _popup_bounds = _popup.FindById<ContainerNode>("popup_bounds");
            // The base call runs last, after every field here has been assigned.
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names sent to the scene state machines; they must match the names
        /// the scene defines.
        /// </summary>
        public static class States
        {
            public const string Up = "up";
        }
    }
}
