/*
 * Controls the wash-me pet character in the toaster. InitializeComponents finds the outer
 * character container and then the inner character beneath it. The container switches between the
 * wash-me and wash-me-ended states, while the inner character takes default, kiss and toaster
 * events and their repeating forms. Only the ended animation has an awaitable form, so callers can
 * await it before going on.
 */
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System.Threading;
using System.Threading.Tasks;

namespace ZALVETIA.Common.UI.UserInterface.PetCommon.Toaster
{
    [DynamicSceneResource("{PetCommon/ToasterCharacter}/character.object")]
    public class PetWashMeToasterCharacterUiControl : UiControl
    {
        public static class States
        {
            public const string WashMe = "washMe";
            public const string WashMeEndedAnim = "washMeEndedAnim";
            public const string Default = "default";
            public const string Kiss = "kiss";
            public const string Toaster = "toaster";
            public const string KissRepeat = "kiss_repeat";
            public const string ToasterRepeat = "toaster_repeat";
        }

        protected ControlNode _petCharacterContainer;
        protected ControlNode _washMeCharacter;

        public PetWashMeToasterCharacterUiControl(AbstractNode rootNode) : base(rootNode)
        {
        }  

        /// <summary>
        /// Returns the task without awaiting it, so cancellation and errors reach the caller;
        /// PetCharacterContainer_WashMeEndedAnim sends the same event without giving back a task.
        /// </summary>
        public Task ShowWashMeEndedAnimationAsync(CancellationToken cancellationToken)
        {
            return _petCharacterContainer.PostStateMachineEventAsync(States.WashMeEndedAnim, cancellationToken);
        }

        public void PetCharacterContainer_WashMe()
        {
            _petCharacterContainer.StateMachine.SendEvent(States.WashMe);
        }

        public void PetCharacterContainer_WashMeEndedAnim()
        {
            _petCharacterContainer.StateMachine.SendEvent(States.WashMeEndedAnim);
        }

        public void WashMeCharacter_Default()
        {
            _washMeCharacter.StateMachine.SendEvent(States.Default);
        }

        public void WashMeCharacter_Kiss()
        {
            _washMeCharacter.StateMachine.SendEvent(States.Kiss);
        }

        public void WashMeCharacter_Toaster()
        {
            _washMeCharacter.StateMachine.SendEvent(States.Toaster);
        }

        public void WashMeCharacter_KissRepeat()
        {
            _washMeCharacter.StateMachine.SendEvent(States.KissRepeat);
        }

        public void WashMeCharacter_ToasterRepeat()
        {
            _washMeCharacter.StateMachine.SendEvent(States.ToasterRepeat);
        }

        /// <summary>
        /// The inner character is searched under the container, so the container lookup must stay
        /// first, and the base call runs once both fields are set.
        /// </summary>
        protected override void InitializeComponents()
        {
            _petCharacterContainer = _sceneObject.FindById<ControlNode>("petCharacterContainer");
            _washMeCharacter = _petCharacterContainer.FindById<ControlNode>("washMeCharacter");

            base.InitializeComponents();
        }
    }
}
