/*
 * Drives the bottom-panel bonus button's scene nodes. InitializeComponents resolves the IconAWM
 * control, its button and three countdown text nodes. After that, UpdateTimer writes a two-digit
 * hours, minutes and seconds readout, and the IconAWM_* and AwmBtn_Up methods push named events
 * into the icon's and the button's state machines. InitializeComponents must run before any other
 * member is used, because every other member reads the fields it sets.
 */
using System;
using ZALVETIA.Common.UI.UserInterface.UserCenter.BonusButtons;
using Evtero.Events;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UserInterface.AlwaysWinMachine
{
    [SceneResource("UserCenter/BottomPanel/AWMIcon.object")]
    public class AwmButtonUiControl : UserCenterBonusButtonItem
    {
        #region States
        /// <summary>
        /// Event names sent to the icon and button state machines; each must equal an event name
        /// defined for those nodes in the scene resource.
        /// </summary>
        public static class States
        {
            public const string AwmInit = "awmInit";
            public const string AwmAnim = "awmAnim";
            public const string AwmTimer = "awmTimer";
            public const string AwmLoading = "awmLoading";
            public const string Up = "up";
        }
        #endregion

        protected ControlNode _iconAWM;
        protected ButtonNode _awmBtn;
        protected MultilineBitmapTextNode _hh;
        protected MultilineBitmapTextNode _mm;
        protected MultilineBitmapTextNode _ss;

        public ButtonNode Button
        {
            get { return _awmBtn; }
        }

        public AwmButtonUiControl(ContainerNode root)
            : base(root)
        {
        }

        /// <summary>
        /// Hours come from TotalHours truncated toward zero, so whole days roll into hours: 1 day 2
        /// h 5 m 9 s shows 26, 05, 09. D2 pads to at least two digits, so 100 hours or more shows
        /// three digits, and a negative span of 90 seconds shows 00, -01, -30.
        /// </summary>
        public void UpdateTimer(TimeSpan timeLeft)
        {
            _hh.TextRenderer.Text = string.Format("{0:D2}", (int)timeLeft.TotalHours);
            _mm.TextRenderer.Text = string.Format("{0:D2}", timeLeft.Minutes);
            _ss.TextRenderer.Text = string.Format("{0:D2}", timeLeft.Seconds);
        }

        public void IconAWM_AwmInit()
        {
            _iconAWM.StateMachine.SendEvent(States.AwmInit);
        }

        public void IconAWM_AwmAnim()
        {
            _iconAWM.StateMachine.SendEvent(States.AwmAnim);
        }

        public void IconAWM_AwmTimer()
        {
            _iconAWM.StateMachine.SendEvent(States.AwmTimer);
        }

        public void IconAWM_AwmLoading()
        {
            _iconAWM.StateMachine.SendEvent(States.AwmLoading);
        }

        public void AwmBtn_Up()
        {
            _awmBtn.StateMachine.SendEvent(States.Up);
        }

        protected override void InitializeComponents()
        {
            // The button and the three text nodes are searched under IconAWM, so it must be
            // resolved first; the base step runs only after every field is set.
            _iconAWM = _sceneObject.FindById<ControlNode>("IconAWM");
            _awmBtn = _iconAWM.FindById<ButtonNode>("awmBtn");
            _hh = _iconAWM.FindById<MultilineBitmapTextNode>("hh");
            _mm = _iconAWM.FindById<MultilineBitmapTextNode>("mm");
            _ss = _iconAWM.FindById<MultilineBitmapTextNode>("ss");

            base.InitializeComponents();
        }
    }
}
