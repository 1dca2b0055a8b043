/*
 * Shows chase progress as a counter that counts up from the last value shown to the newest gain,
 * then closes itself after the squirrel dialog's show animation. UpdateGain accepts only increases
 * and restarts the counting animation from _currentProgress. It does this only while _visible,
 * which is set on open and cleared on close. A gain that arrives before the popup opens is stored
 * and animated when it opens. RenderCurrentProgress is the only writer of _currentProgress and
 * also picks the balloon state.
 */
using Evtero.Fsm;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using System;
using System.Linq;
using ZALVETIA.Common.Model.Utils;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AztecDigChase
{
    [SceneResource("AztecDig/AztecPopup/sceneAztecPopUp.object")]
    public class AztecDigChaseProgressPopup : PopupV3<bool>, IChaseProgressPopup
    {
        /// <summary>
        /// Duration is 100 per unit of gain, capped at MaxProgressAnimationTime. For example, 3 to
        /// 8 takes 5 × 100 = 500, while 0 to 20 would be 2000 and is capped at 1500.
        /// </summary>
        const float ProgressAnimationTime = 100; // per amount
        const float MaxProgressAnimationTime = 1500;

        private Animator _progressAnimator;
        protected ControlNode _squirrelDialog;
        protected ButtonNode _infoButton;
        protected ControlNode _balloons;
        protected ButtonNode _xBtn;
        protected ContainerNode _coinsNumber;
        protected BitmapTextNode _coinsNumberCoinsNumber;

        /// <summary>
        /// This is the last value rendered. Restarting from it means a new gain continues counting
        /// from the screen value instead of jumping back.
        /// </summary>
        private int _currentProgress;
        private int _progressGain;
        private bool _visible;

        public AztecDigChaseProgressPopup(ContainerNode root) : base(root)
        {
            OnOpened += OnPopupShowed;
            OnClosed += OnPopupClosed;
        }

        public void Init(int progressGain)
        {
            UpdateGain(progressGain);
        }

        public void UpdateGain(int progressGain)
        {
            // Equal or smaller values are ignored, so 0 (the initial _progressGain) or a repeated
            // value starts no animation.
            if (progressGain > _progressGain)
            {
                _progressGain = progressGain;
                AnimateProgressIfShown();
            }
        }
        
        private void AnimateProgressIfShown()
        {
            // The old animator is disposed before the visibility check, so a hidden popup never
            // keeps an earlier animation running.
            _progressAnimator?.Dispose();

            if (!_visible)
            {
                return;
            }

            _progressAnimator = new Animator(Game.FramePulse);
            // Each frame truncates the interpolated float, so 7.9 shows 7. The completion callback
            // renders _progressGain exactly, so the final number is always reached.
            _progressAnimator.LinearInterpolation(Math.Min(ProgressAnimationTime * (_progressGain - _currentProgress), MaxProgressAnimationTime), _currentProgress, _progressGain, f => RenderCurrentProgress((int) f), () => RenderCurrentProgress(_progressGain));
        }

        private void RenderCurrentProgress(int progress)
        {
            _currentProgress = progress;
            _coinsNumberCoinsNumber.TextRenderer.Text = _currentProgress.ToString();
            // Exactly 1 sends "dig"; every other value, including 0, sends "digs".
            if (progress == 1) Balloons_Dig();
            else Balloons_Digs();
        }

        public event Action ShowInfoClicked;

        protected override void OnInitialize()
        {
            base.OnInitialize();
            // The event is read at click time, so handlers subscribed after initialization still
            // receive clicks.
            _infoButton.Clicked += () =>
            {
                ShowInfoClicked?.Invoke();
            };
            _xBtn.Clicked += (Close);
        }

        /// <summary>
        /// _visible is set before animating, so a gain stored before opening starts counting now.
        /// Close follows the show event's completion, and no token is passed to that wait.
        /// </summary>
        private async void OnPopupShowed()
        {
            _visible = true;
            AnimateProgressIfShown();
            await _squirrelDialog.PostStateMachineEventAsync("show");
            Close();
        }

        /// <summary>
        /// After this, UpdateGain only records new values until the popup opens again.
        /// </summary>
        private void OnPopupClosed(bool result)
        {
            _visible = false;
            _progressAnimator?.Dispose();
        }


        #region GeneratedUiSections


        #region GeneratedStateMachine
        public void SquirrelDialog_Default() => _squirrelDialog.StateMachine.SendEvent("default");
        public void SquirrelDialog_Show() => _squirrelDialog.StateMachine.SendEvent("show");
        public void InfoButton_Up() => _infoButton.StateMachine.SendEvent("up");
        public void Balloons_Digs() => _balloons.StateMachine.SendEvent("digs");
        public void Balloons_Dig() => _balloons.StateMachine.SendEvent("dig");
        public void XBtn_Up() => _xBtn.StateMachine.SendEvent("up");

        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Up = "up";
            public const string Digs = "digs";
            public const string Dig = "dig";
        }
        #endregion //GeneratedStateMachine

        /// <summary>
        /// Each lookup searches under an earlier result, and the text node shares the "CoinsNumber"
        /// id with its container, so it must be found under _coinsNumber.
        /// </summary>
        protected override void InitializeComponents()
        {
            _squirrelDialog = _sceneObject.FindById<ControlNode>("squirrelDialog");
            _infoButton = _squirrelDialog.FindById<ButtonNode>("infoButton");
            _balloons = _squirrelDialog.FindById<ControlNode>("balloons");
            _xBtn = _squirrelDialog.FindById<ButtonNode>("xBtn");
            _coinsNumber = _balloons.FindById<ContainerNode>("CoinsNumber");
            _coinsNumberCoinsNumber = _coinsNumber.FindById<BitmapTextNode>("CoinsNumber");
            base.InitializeComponents();
        }
        #endregion //GeneratedUiSections
    }
}
