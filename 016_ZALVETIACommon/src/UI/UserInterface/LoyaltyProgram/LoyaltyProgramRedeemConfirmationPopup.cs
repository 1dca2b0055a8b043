/*
 * Presents a redemption confirmation popup built from three state machines: the main content node,
 * a top logo node, and a text node nested in the content that selects among text variants. The SKU
 * name goes into a multiline text node inside the text states node. Clicks on the thanks button
 * are forwarded through ThanksButtonClicked, and the popup does not close itself on that click.
 * OutroAnimAsync posts the outro event with the caller's cancellation token and returns the
 * resulting task, while the one-line senders below send their events directly through
 * StateMachine.SendEvent.
 */
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Popups;
using System.Threading.Tasks;
using System.Threading;
using Evtero;
using Evtero.Fsm;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [SceneResource("LoyaltyProgram/Popups/togarificPopup.object", AsyncStates.Preload)]
    public class LoyaltyProgramRedeemConfirmationPopup : PopupV3Layout<Unit>
    {
        /// <summary>
        /// The intro, static, outro and empty names serve both the content node and the logo node;
        /// text1 to text3 serve only the text node.
        /// </summary>
        public static class States
        {
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
            public const string Empty = "empty";

            public const string Text1 = "text1";
            public const string Text2 = "text2";
            public const string Text3 = "text3";

            public const string Up = "up";
            public const string Disabled = "disabled";
        }

        protected ControlNode _togarificStates;
        protected ControlNode _logoTopStates;
        protected ControlNode _togarificTextStates;
        protected ButtonNode _thanksBtn;
        protected MultilineBitmapTextNode _text;


        /// <summary>
        /// Handlers are attached straight to the button, and nothing here calls Close, so closing
        /// is left to whoever subscribes.
        /// </summary>
        public event System.Action ThanksButtonClicked
        {
            add => _thanksBtn.Clicked += value;
            remove => _thanksBtn.Clicked -= value;
        }

        public LoyaltyProgramRedeemConfirmationPopup(ContainerNode node) : base(node) { }

        /// <summary>
        /// Only the content node receives outro here; the logo node is not sent an event by this
        /// method.
        /// </summary>
        public Task OutroAnimAsync(CancellationToken cancellationToken)
        {
            return _togarificStates.PostStateMachineEventAsync(States.Outro, cancellationToken);
        }

        /// <summary>
        /// Any string is passed through unchanged. The senders for this node use text1, text2 and
        /// text3, and this method posts the event instead of calling StateMachine.SendEvent as they
        /// do.
        /// </summary>
        public void SetTextState(string state)
        {
            _togarificTextStates.PostStateMachineEvent(state);
        }

        /// <summary>
        /// Writes to the node found inside the text states node, so the text belongs to whichever
        /// text state is active.
        /// </summary>
        public void SetSkuName(string skuName)
        {
            _text.TextRenderer.Text = skuName;
        }
        public void TogarificStates_Intro()
        {
            _togarificStates.StateMachine.SendEvent(States.Intro);
        }
        public void TogarificStates_Static()
        {
            _togarificStates.StateMachine.SendEvent(States.Static);
        }
        public void TogarificStates_Outro()
        {
            _togarificStates.StateMachine.SendEvent(States.Outro);
        }
        public void TogarificStates_Empty()
        {
            _togarificStates.StateMachine.SendEvent(States.Empty);
        }
        public void TogarificTextStates_Text1()
        {
            _togarificTextStates.StateMachine.SendEvent(States.Text1);
        }
        public void TogarificTextStates_Text2()
        {
            _togarificTextStates.StateMachine.SendEvent(States.Text2);
        }
        public void TogarificTextStates_Text3()
        {
            _togarificTextStates.StateMachine.SendEvent(States.Text3);
        }
        public void ThanksBtn_Up()
        {
            _thanksBtn.StateMachine.SendEvent(States.Up);
        }
        public void ThanksBtn_Disabled()
        {
            _thanksBtn.StateMachine.SendEvent(States.Disabled);
        }
        public void LogoTopStates_Intro()
        {
            _logoTopStates.StateMachine.SendEvent(States.Intro);
        }
        public void LogoTopStates_Static()
        {
            _logoTopStates.StateMachine.SendEvent(States.Static);
        }
        public void LogoTopStates_Outro()
        {
            _logoTopStates.StateMachine.SendEvent(States.Outro);
        }
        public void LogoTopStates_Empty()
        {
            _logoTopStates.StateMachine.SendEvent(States.Empty);
        }

        /// <summary>
        /// Lookups are nested: the text states node and the button come from the content node, and
        /// the text node comes from the text states node, so parents are resolved first.
        /// </summary>
        protected override void InitializeComponents()
        {
            _togarificStates = _sceneObject.FindById<ControlNode>("togarificStates");
            _logoTopStates = _sceneObject.FindById<ControlNode>("logoTopStates");
            _togarificTextStates = _togarificStates.FindById<ControlNode>("togarificTextStates");
            _thanksBtn = _togarificStates.FindById<ButtonNode>("thanksBtn");
            _text = _togarificTextStates.FindById<MultilineBitmapTextNode>("text");
            base.InitializeComponents();
        }
    }
}
