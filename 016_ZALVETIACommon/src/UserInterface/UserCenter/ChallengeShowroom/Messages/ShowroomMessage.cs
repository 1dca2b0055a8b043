/*
 * Wraps the showroom message scene and exposes two state machines. The one on the MessageType node
 * takes the init, load-error and completed-challenge events. The one on the nested TextType node
 * takes six text-variant events. Each one-line method sends one fixed event that matches a States
 * constant.
 */
using Slots.Common.Scene.Resources;
using Evtero.Scene.V3;
using Slots.Common.Screen;
using Evtero.Fsm;

namespace ZALVETIA.Common.UserInterface.UserCenter.ChallengeShowroom.Messages
{
    [SceneResource("ChallengeShowroom/ShowroomPopup/ErrorMessages.object")]
    public class ShowroomMessage : UiControl
    {
        /// <summary>
        /// Root of both other lookups; Message and TextType are searched inside it.
        /// </summary>
        protected ControlNode _messageType;
        protected ContainerNode _message;
        protected ControlNode _textType;

        public ShowroomMessage(AbstractNode rootNode) 
            : base(rootNode)
        {
        }

        public void MessageType_Init() { _messageType.StateMachine.SendEvent("init");}
        public void MessageType_LoadError() { _messageType.StateMachine.SendEvent("load_error"); }
        public void MessageType_CompleteChallenge() { _messageType.StateMachine.SendEvent("complete_challenge");}
        /// <summary>
        /// Events for the TextType machine, sent separately from the message-type events above.
        /// </summary>
        public void TextType_Medal() { _textType.StateMachine.SendEvent("medal"); }
        public void TextType_Daily() { _textType.StateMachine.SendEvent("daily"); }
        public void TextType_Explorer() { _textType.StateMachine.SendEvent("explorer");}
        public void TextType_Power() { _textType.StateMachine.SendEvent("power");}
        public void TextType_Master() { _textType.StateMachine.SendEvent("master");}
        public void TextType_Special() { _textType.StateMachine.SendEvent("special");}

        protected override void InitializeComponents()
        {
            _messageType = _sceneObject.FindById<ControlNode>("MessageType");
            _message = _messageType.FindById<ContainerNode>("Message");
            _textType = _messageType.FindById<ControlNode>("TextType");
            
            // Runs after all three fields are assigned.
            base.InitializeComponents();
        }

        public static class States
        {
            /// <summary>
            /// Names of the events sent above, grouped as message-type events and then text-type
            /// events.
            /// </summary>
            public const string Init = "init";
            public const string LoadError = "load_error";
            public const string CompleteChallenge = "complete_challenge";

            public const string Medal = "medal";
            public const string Daily = "daily";
            public const string Explorer = "explorer";
            public const string Power = "power";
            public const string Master = "master";
            public const string Special = "special";
        }
    }
}
