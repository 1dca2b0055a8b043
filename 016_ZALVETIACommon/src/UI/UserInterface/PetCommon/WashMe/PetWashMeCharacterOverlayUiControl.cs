/*
 * Drives a stars overlay animation: InitializeComponents finds the starsAnimation node under
 * starsHolder, and the two public methods send string events to that node's state machine. Both
 * methods need InitializeComponents to have run first, because _starsAnimation stays null until
 * then.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.PetCommon.WashMe
{
    [DynamicSceneResource("{Anim_Pet/WashMe}/stars.object")]
    public class PetWashMeCharacterOverlayUiControl : UiControl
    {
        public static class States
        {
            public const string StarsAnimation = "stars_animation";
            public const string Off = "off";
        }

        protected ControlNode _starsHolder;
        protected ControlNode _starsAnimation;

        public void StarsAnimation_StarsAnimation()
        {
            // The event name equals States.StarsAnimation.
            _starsAnimation.StateMachine.SendEvent("stars_animation");
        }

        public void StarsAnimation_Off()
        {
            _starsAnimation.StateMachine.SendEvent("off");
        }

        public PetWashMeCharacterOverlayUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        protected override void InitializeComponents()
        {
            _starsHolder = _sceneObject.FindById<ControlNode>("starsHolder");
            // The search is scoped to starsHolder, not the whole scene object.
            _starsAnimation = _starsHolder.FindById<ControlNode>("starsAnimation");

            base.InitializeComponents();
        }
    }
}
