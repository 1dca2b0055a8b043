/*
 * Drives one selectable country entry in a scene layout. The displayed name is written to a
 * regular and a bold text node at once. A click on the button moves the entry into its highlight
 * state and raises Clicked with the entry itself, but only when SetHighlightedState reports that
 * the state actually changed. InitializeComponents has to resolve the nodes before OnInitialize
 * subscribes to the button, and before Name or any state method is used.
 */
using Evtero;
using Evtero.Graphics;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Scene.V3.Layout;
using Slots.Common.Scene.Resources;
using Slots.Common.Screen;
using System;
using Evtero.Fsm;
using Evtero.Ext;

namespace ZALVETIA.Common.UI.UserInterface.LoyaltyProgram
{
    [NotUniquePerMoment(300)]
    [SceneResource("LoyaltyProgram/Popups/countryName.object", AsyncStates.Preload)]
    public class LoyaltyProgramCountryUiControl : LayoutElementUiControl
    {
        public static class States
        {
            public const string Default = "default";
            public const string Highlight = "highlight";
            public const string Up = "up";
            public const string Disabled = "disabled";
        }

        protected ControlNode _countryNameStates;
        protected ButtonNode _countryNameBtn;
        protected BitmapTextNode _countryNameRegular;
        protected BitmapTextNode _countryNameBold;

        public event System.Action<LoyaltyProgramCountryUiControl> Clicked;

        public string Code { get; set; }
        /// <summary>
        /// The setter keeps both text nodes identical, so the getter reads only the regular one.
        /// </summary>
        public string Name
        {
            get => _countryNameRegular.TextLineRenderer.Text;
            set => _countryNameRegular.TextLineRenderer.Text = _countryNameBold.TextLineRenderer.Text = value;
        }

        public LoyaltyProgramCountryUiControl(BoundsLayoutElementNode root) : base(root) { }

        /// <summary>
        /// Returns true only when an event was sent. For example, with Code "FR" and the node in
        /// default, passing true sends "highlight" and returns true. A second call finds the node
        /// already in highlight and returns false. A null or empty Code always returns false and
        /// sends nothing.
        /// </summary>
        public bool SetHighlightedState(bool highlighted)
        {
            string state = highlighted ? States.Highlight : States.Default;
            if (string.IsNullOrEmpty(Code) || _countryNameStates.IsInState(state))
            {
                return false;
            }
            _countryNameStates.StateMachine.SendEvent(state);
            return true;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Clicked is raised only on a real change, so clicking an entry that is already
            // highlighted, or one with no Code, notifies no one.
            _countryNameBtn.Clicked += () =>
            {
                if (SetHighlightedState(true))
                {
                    Clicked?.Invoke(this);
                }
            };
        }

        public void CountryNameStates_Default()
        {
            _countryNameStates.StateMachine.SendEvent(States.Default);
        }
        public void CountryNameStates_Highlight()
        {
            _countryNameStates.StateMachine.SendEvent(States.Highlight);
        }
        public void CountryNameBtn_Up()
        {
            _countryNameBtn.StateMachine.SendEvent(States.Up);
        }
        public void CountryNameBtn_Disabled()
        {
            _countryNameBtn.StateMachine.SendEvent(States.Disabled);
        }
        protected override void InitializeComponents()
        {
            _countryNameStates = _sceneObject.FindById<ControlNode>("countryNameStates");
            _countryNameBtn = _sceneObject.FindById<ButtonNode>("countryNameBtn");
            _countryNameRegular = _countryNameStates.FindById<BitmapTextNode>("countryNameRegular");
            _countryNameBold = _countryNameStates.FindById<BitmapTextNode>("countryNameBold");
            // The base call comes after the lookups, so the fields are already set when it runs.
            base.InitializeComponents();
        }
    }
}
