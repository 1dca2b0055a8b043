/*
 * Wraps the regular pet character shown in the toaster, loaded from a dynamic scene resource whose
 * path starts with a braced segment. InitializeComponents finds the one holder node, and each
 * public method then sends a fixed event name to that node's state machine.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;

namespace ZALVETIA.Common.UI.UserInterface.PetCommon.Toaster
{
    [NotUniquePerMoment(UniquePerMomentRestriction.Max2)]
    [DynamicSceneResource("{Anim_Pet/RegularToasterCharacter}/character.object")]
    public class PetRegularToasterCharacterUiControl : UiControl
    {
        public static class States
        {
            public const string Default = "default";
            public const string Idle = "idle";
            public const string IdleRepeat = "idle_repeat";
        }

        protected ControlNode _petCharacterHolder;

        public PetRegularToasterCharacterUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }

        /// <summary>
        /// Forwards to PetCharacterHolder_IdleRepeat and does nothing else.
        /// </summary>
        public void RegularCharacterIdleRepeat()
        {
            PetCharacterHolder_IdleRepeat();
        }

        public void PetCharacterHolder_Default()
        {
            _petCharacterHolder.StateMachine.SendEvent(States.Default);
        }

        public void PetCharacterHolder_Idle()
        {
            _petCharacterHolder.StateMachine.SendEvent(States.Idle);
        }

        public void PetCharacterHolder_IdleRepeat()
        {
            _petCharacterHolder.StateMachine.SendEvent(States.IdleRepeat);
        }

        protected override void InitializeComponents()
        {
            // The holder is looked up directly on the scene object before the base initialization
            // runs.
            _petCharacterHolder = _sceneObject.FindById<ControlNode>("petCharacterHolder");
            base.InitializeComponents();
        }
    }
}
