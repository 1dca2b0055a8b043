/*
 * Displays a chase mission-complete popup that shows the coin reward and closes itself once the
 * dialog's show animation ends. On open, Show is posted to the squirrelDialog state machine and
 * awaited; on close, whether from the x button or from the automatic close, a shared token source
 * is cancelled so a pending await stops and no second Close follows. Clicks on the info button are
 * forwarded as ShowInfoClicked. OnInitialize and InitReward both use fields that
 * InitializeComponents assigns.
 */
using System;
using System.Threading;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Evtero.Utils;
using Slots.Common.Scene.Resources;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.PinkPantherChase
{
    [DynamicSceneResource("{PinkPantherChase}/AwesomePopup/scenePinkPantherPopUp.object", SceneAspect.Overlay)]
    public class PinkPantherChaseMissionCompletePopup : PopupV3<bool>, IChaseMissionCompletePopup
    {
        public static class States
        {
            public const string Default = "default";

            public const string Show = "show";

            public const string Up = "up";
        }

        protected ControlNode _squirrelDialog;

        protected ButtonNode _infoButton;

        protected ButtonNode _closeBtn;

        protected RenderStatesNode _coins_txt;

        protected ButtonNode _xBtn;

        protected ContainerNode _coins;

        protected ContainerNode _coinsBalans;

        protected ContainerNode _coinsNumber;

        protected BitmapTextNode _coinsNumberCoinsNumber;

        /// <summary>
        /// Raised from the info button; with no subscriber the null-conditional makes the click do
        /// nothing.
        /// </summary>
        public event Action ShowInfoClicked;

        /// <summary>
        /// Cancelled once, on close, and never reset, which ties the automatic close to this
        /// popup's lifetime.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public PinkPantherChaseMissionCompletePopup(ContainerNode root) : base(root)
        {
            // Handlers are attached in the constructor so they are in place before any open or
            // close.
            OnOpened += OnPopupShowed;
            OnClosed += OnPopupClosed;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            _infoButton.Clicked += () => ShowInfoClicked?.Invoke();
            _xBtn.Clicked += Close;
        }

        public void InitReward(int missionIndex, double coins, int chestTypeId)
        {
            // Only the coins value reaches the scene, written as text through
            // ToCommaSeparatedString.
            _coinsNumberCoinsNumber.TextRenderer.Text = coins.ToCommaSeparatedString();
        }

        /// <summary>
        /// async void because it is an event handler; an OperationCanceledException from closing
        /// mid-animation is expected and swallowed.
        /// </summary>
        private async void OnPopupShowed()
        {
            try
            {
                await _squirrelDialog.PostStateMachineEventAsync(States.Show, _cts.Token);

                // Prevents a second Close when the popup was closed while the animation ran but
                // the await still completed normally.
                if (!_cts.IsCancellationRequested)
                {
                    Close();
                }
            }
            catch (OperationCanceledException)
            {

            }
        }

        /// <summary>
        /// The close result is not used; cancelling only ends the pending dialog await.
        /// </summary>
        private void OnPopupClosed(bool result)
        {
            _cts.Cancel();
        }

        public void SquirrelDialog_Default()
        {
            _squirrelDialog.StateMachine.SendEvent(States.Default);
        }
        public void SquirrelDialog_Show()
        {
            _squirrelDialog.StateMachine.SendEvent(States.Show);
        }
        public void InfoButton_Up()
        {
            _infoButton.StateMachine.SendEvent(States.Up);
        }
        public void CloseBtn_Up()
        {
            _closeBtn.StateMachine.SendEvent(States.Up);
        }
        public void XBtn_Up()
        {
            _xBtn.StateMachine.SendEvent(States.Up);
        }
        protected override void InitializeComponents()
        {
            // Every lookup searches inside a node found just before it, so this order must be
            // kept, and the base runs after all fields are set.
            _squirrelDialog = _sceneObject.FindById<ControlNode>("squirrelDialog");
            _infoButton = _squirrelDialog.FindById<ButtonNode>("infoButton");
            _closeBtn = _squirrelDialog.FindById<ButtonNode>("CloseBtn");
            _coins_txt = _squirrelDialog.FindById<RenderStatesNode>("coins_txt");
            _xBtn = _squirrelDialog.FindById<ButtonNode>("xBtn");
            _coins = _coins_txt.FindById<ContainerNode>("coins");
            _coinsBalans = _coins.FindById<ContainerNode>("CoinsBalans");
            _coinsNumber = _coinsBalans.FindById<ContainerNode>("CoinsNumber");
            _coinsNumberCoinsNumber = _coinsNumber.FindById<BitmapTextNode>("CoinsNumber");
            base.InitializeComponents();
        }
    }
}
