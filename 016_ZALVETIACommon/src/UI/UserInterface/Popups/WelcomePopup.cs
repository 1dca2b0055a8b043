/*
 * Shows a welcome bonus popup and lets callers drive its collect button and close timer.
 * InitializeComponents looks up the child nodes by id in the scene object, and OnInitialize
 * registers the collect button with the sound manager and forwards its clicks to
 * CollectBtnOnClicked. Init writes the bonus amount into the text node. The remaining public
 * methods send the string events in States to a node's state machine. Dispose removes the sound
 * subscription made in OnInitialize.
 */
using System;
using Evtero;
using Evtero.Ext;
using Evtero.Utils;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots;
using Slots.Common;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Popups
{
    [SceneResource("Popups/Welcome/welcomePopup.object", AsyncStates.Sync)]
    public class WelcomePopup : PopupV3Layout<Unit>
    {
        private SoundManager _soundManager;
        protected ControlNode _particlesState;
        protected ButtonNode _collectBtn;
        protected BitmapTextNode _coinsGiftValue;
        protected ControlNode _timerCloseEvent;
        protected ControlNode _coinsAnimationHolder;
        
        public event Action CollectBtnOnClicked;
        /// <summary>
        /// Returns the control node typed as a ContainerNode, so outside code can place coin
        /// animations in it without the control type.
        /// </summary>
        public ContainerNode CoinsAnimationHolder => _coinsAnimationHolder;

        public WelcomePopup(ContainerNode node, SoundManager soundManager) : base(node)
        {
            _soundManager = soundManager;
        }
        
        protected override void OnInitialize()
        {
            base.OnInitialize();

            _soundManager.Subscribe(_collectBtn);
            // The lambda raises the popup's own event, so listeners attach to the popup rather
            // than the button; the null check skips the call when no one listens.
            _collectBtn.Clicked += () =>
            {
                CollectBtnOnClicked?.Invoke();
            };
        }

        public void Init(double welcomeBonus)
        {
            _coinsGiftValue.TextRenderer.Text = welcomeBonus.ToCommaSeparatedString();
        }

        protected override void Dispose(bool disposing)
        {
            // Unsubscribes only on explicit disposal, pairing with the Subscribe call in
            // OnInitialize.
            if (disposing)
            {
                _soundManager.Unsubscribe(_collectBtn);
            }
            base.Dispose(disposing);
        }

        public void CollectBtn_Up()
        {
            _collectBtn.StateMachine.SendEvent(States.Up);
        }
        
        public void TimerCloseEvent_StartTime()
        {
            _timerCloseEvent.StateMachine.SendEvent(States.StartTime);
        }
        
        public void TimerCloseEvent_StopTime()
        {
            _timerCloseEvent.StateMachine.SendEvent(States.StopTime);
        }

        protected override void InitializeComponents()
        {
            _particlesState = _sceneObject.FindById<ControlNode>("particlesState");
            _collectBtn = _sceneObject.FindById<ButtonNode>("CollectBtn");
            _coinsGiftValue = _sceneObject.FindById<BitmapTextNode>("CoinsGiftValue");
            _timerCloseEvent = _sceneObject.FindById<ControlNode>("timerCloseEvent");
            _coinsAnimationHolder = _sceneObject.FindById<ControlNode>("coinsAnimationHolder");
            
            base.InitializeComponents();
        }
        
        public static class States
        {
            /// <summary>
            /// The values are the event names sent to the nodes' state machines by the methods
            /// above.
            /// </summary>
            public const string Up = "up";
            public const string StartTime = "startTime";
            public const string StopTime = "stopTime";
        }
    }
}
