/*
 * Binds the ButtonLeftHolder scene object to a bottom-panel control and drives its button through
 * a state machine. InitializeComponents resolves a chain of nodes by id. The four public state
 * methods each forward to a ButtonLeftHolderBtn_* method, which sends one event string to the
 * button's state machine. Those methods use _buttonLeftHolderBtn, which is assigned only in
 * InitializeComponents, so it must run first.
 */
namespace ZALVETIA.Common.UI.UserInterface.LobbyCustomization.BottomPanel
{
    using Evtero.Fsm;
    using Evtero.Scene.V3;
    using Evtero.Scene.V3.Layout;
    using Slots.Common.Scene.Resources;
    using Slots.Common.Screen;

    [SceneResource("Panels/ButtonLeftHolder/ButtonLeftHolder.object")]
    public class ButtonLeftHolderItem : LayoutElementUiControl, IBottomPanelItem
    {
        protected BoundsLayoutElementNode _buttonLeftHolder;

        protected ControlNode _buttonLeftHolderBtn;

        protected ContainerNode _tabButton;

        protected ContainerNode _buttonHolder;

        protected ContainerNode _bubbleHolder;

        /// <summary>
        /// Returns the inner "buttonHolder" node, which is null until InitializeComponents has run.
        /// </summary>
        public ContainerNode ButtonHolder
        {
            get { return _buttonHolder; }
        }

        public ButtonLeftHolderItem(BoundsLayoutElementNode rootNode)
            : base(rootNode)
        {
        }

        public void Intro()
        {
            ButtonLeftHolderBtn_Intro();
        }

        public void Outro()
        {
            ButtonLeftHolderBtn_Outro();
        }

        public void Static()
        {
            ButtonLeftHolderBtn_Static();
        }

        public void Empty()
        {
            ButtonLeftHolderBtn_Empty();
        }

        public void ButtonLeftHolderBtn_Intro()
        {
            // Sends the literal rather than States.Intro, so changing a state name means editing
            // both places; the same holds for the other three senders.
            _buttonLeftHolderBtn.StateMachine.SendEvent("intro");
        }

        public void ButtonLeftHolderBtn_Static()
        {
            _buttonLeftHolderBtn.StateMachine.SendEvent("static");
        }

        public void ButtonLeftHolderBtn_Outro()
        {
            _buttonLeftHolderBtn.StateMachine.SendEvent("outro");
        }

        public void ButtonLeftHolderBtn_Empty()
        {
            _buttonLeftHolderBtn.StateMachine.SendEvent("empty");
        }

        protected override void InitializeComponents()
        {
            // Each lookup searches inside the node found before it: TabButton is under
            // ButtonLeftHolderBtn, and buttonHolder and BubbleHolder are under TabButton.
            _buttonLeftHolder = _sceneObject.FindById<BoundsLayoutElementNode>("ButtonLeftHolder");
            _buttonLeftHolderBtn = _buttonLeftHolder.FindById<ControlNode>("ButtonLeftHolderBtn");

            _tabButton = _buttonLeftHolderBtn.FindById<ContainerNode>("TabButton");
            _buttonHolder = _tabButton.FindById<ContainerNode>("buttonHolder");
            _bubbleHolder = _tabButton.FindById<ContainerNode>("BubbleHolder");

            // The base initialization is called only after all five fields are assigned, so
            // anything it triggers sees them set.
            base.InitializeComponents();
        }

        /// <summary>
        /// These are the event names the button's state machine receives, but the send methods do
        /// not reference them.
        /// </summary>
        public static class States
        {
            public const string Intro = "intro";
            public const string Static = "static";
            public const string Outro = "outro";
            public const string Empty = "empty";
        }
    }
}
