/*
 * Wraps the group extension scene object, exposing its pages holder, swipe area, page label, and
 * previous and next buttons. InitializeComponents finds these nodes by id under
 * groupSceneExtensionContainer and then calls the base. OnInitialize relies on those fields
 * already being set, because it forwards button clicks to PreviousGroupButtonClicked and
 * NextGroupButtonClicked. The other public methods send single named events to the container's
 * state machine or to a button's state machine.
 */
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;

namespace ZALVETIA.Common.UserInterface.Collectibles.GroupPages
{
    [SceneResource("Collectibles/SceneGroup/sceneGroupExtension@.object")]
    public class CollectiblesGroupExtensionUiControl : UiControl
    {
        /// <summary>
        /// Event names that the methods below send to the container and button state machines.
        /// </summary>
        public static class States
        {
            public const string Default = "default";
            public const string FadeIn = "fadeIn";
            public const string FadeOut = "fadeOut";
            public const string Show = "show";
            public const string Hide = "hide";
            public const string Up = "up";
        }

        protected ControlNode _groupSceneExtensionContainer;
        protected RenderStatesNode _groupPagesHolder;
        protected WidgetNode _swipeArea;
        protected ContainerNode _groupButtons;
        protected ButtonNode _btnPrev;
        protected ButtonNode _btnNext;
        protected MultilineBitmapTextNode _pageNumberTxt;

        public ContainerNode GroupPagesHolder { get { return _groupPagesHolder; } }

        public WidgetNode SwipeArea { get { return _swipeArea; } }

        public event Action NextGroupButtonClicked;
        public event Action PreviousGroupButtonClicked;

        /// <summary>
        /// Write-only. It sets the label text directly, so it needs InitializeComponents to have
        /// found pageNumberTxt first.
        /// </summary>
        public string PageText
        {
            set
            {
                this._pageNumberTxt.TextRenderer.Text = value;
            }
        }

        public CollectiblesGroupExtensionUiControl(AbstractNode node) : base(node)
        {
        }

        /// <summary>
        /// The lambdas read the events when a click happens, so handlers added later still fire,
        /// and a click with no handler does nothing.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _btnPrev.Clicked += () => PreviousGroupButtonClicked?.Invoke();
            _btnNext.Clicked += () => NextGroupButtonClicked?.Invoke();
        }

        public void GroupSceneExtensionContainer_Default()
        {
            this._groupSceneExtensionContainer.StateMachine.SendEvent(States.Default);
        }

        public void GroupSceneExtensionContainer_FadeIn()
        {
            this._groupSceneExtensionContainer.StateMachine.SendEvent(States.FadeIn);
        }

        public void GroupSceneExtensionContainer_FadeOut()
        {
            this._groupSceneExtensionContainer.StateMachine.SendEvent(States.FadeOut);
        }

        public void GroupSceneExtensionContainer_Show()
        {
            this._groupSceneExtensionContainer.StateMachine.SendEvent(States.Show);
        }

        public void GroupSceneExtensionContainer_Hide()
        {
            this._groupSceneExtensionContainer.StateMachine.SendEvent(States.Hide);
        }

        /// <summary>
        /// Sends Up to the state machine of one button only, leaving the container unchanged.
        /// </summary>
        public void BtnPrev_Up()
        {
            _btnPrev.StateMachine.SendEvent(States.Up);
        }

        public void BtnNext_Up()
        {
            this._btnNext.StateMachine.SendEvent(States.Up);
        }

        /// <summary>
        /// Lookups are nested: the holder, swipe area and buttons container are found under the
        /// extension container, and the buttons and page label under groupButtons. Each lookup
        /// depends on its parent having been found first.
        /// </summary>
        protected override void InitializeComponents()
        {
            this._groupSceneExtensionContainer = this._sceneObject.FindById<ControlNode>("groupSceneExtensionContainer");
            this._groupPagesHolder = this._groupSceneExtensionContainer.FindById<RenderStatesNode>("groupPagesHolder");
            this._swipeArea = this._groupSceneExtensionContainer.FindById<WidgetNode>("swipeArea");

            this._groupButtons = this._groupSceneExtensionContainer.FindById<ContainerNode>("groupButtons");
            this._btnPrev = this._groupButtons.FindById<ButtonNode>("btnPrev");
            this._btnNext = this._groupButtons.FindById<ButtonNode>("btnNext");
            this._pageNumberTxt = this._groupButtons.FindById<MultilineBitmapTextNode>("pageNumberTxt");

            base.InitializeComponents();
        }
    }
}
