/*
 * Shows a mission-complete popup with the coin reward, plays the squirrel dialog's show animation
 * when opened and closes itself when that animation ends. One cancellation source is shared by the
 * open and close handlers. Closing cancels it, so a popup closed early does not try to close again
 * once the animation finishes. InitReward must be called after InitializeComponents, because it
 * writes into a node found there.
 */
using System;
using System.Threading;
using Evtero.Ext;
using Evtero.Fsm;
using Evtero.Utils;
using Evtero.Scene.V3;
using Evtero.Scene.V3.Widgets;
using Slots.Common.Scene.Resources;
using ZALVETIA.Common.UI.UserInterface.Challenges.Chase;
using ZALVETIA.Common.UserInterface.Popups;

namespace ZALVETIA.Common.UI.UserInterface.Challenges.AutumnChase
{
    [SceneResource("AutumnChase/AwesomePopup/sceneAutumnPopUp.object")]
    public class AutumnChaseMissionCompletePopup : PopupV3<bool>, IChaseMissionCompletePopup
    {
        public event Action ShowInfoClicked;
        /// <summary>
        /// A single source serves the popup's whole life. It is cancelled on close and never
        /// recreated, so its token stays cancelled after the first close.
        /// </summary>
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();
        #region GeneratedUiSections
        #region GeneratedUiSections_Declarations
        protected ControlNode _squirrelDialog;
        protected RenderStatesNode _squirrel;
        protected RenderStatesNode _coins_txt;
        protected ButtonNode _closeBtn;
        protected ContainerNode _coins;
        protected ContainerNode _coinsBalans;
        protected BitmapTextNode _coinsNumber;
        #endregion //GeneratedUiSections_Declarations

        /// <summary>
        /// Subscribing here, before any open, ensures the first open already triggers the
        /// auto-close logic.
        /// </summary>
        public AutumnChaseMissionCompletePopup(ContainerNode root) : base(root)
        {
            OnOpened += OnPopupShowed;
            OnClosed += OnPopupClosed;
        }

        /// <summary>
        /// Only the coin amount reaches the screen, written as comma-separated text into
        /// CoinsNumber.
        /// </summary>
        public void InitReward(int missionIndex, double coins, int chestTypeId)
        {
            _coinsNumber.TextRenderer.Text = coins.ToCommaSeparatedString();
        }


        #region GeneratedStateMachine
        #region GeneratedStateMachine_Methods
        public void SquirrelDialog_Default() => _squirrelDialog.StateMachine.SendEvent("default");
        public void SquirrelDialog_Show() => _squirrelDialog.StateMachine.SendEvent("show");
        public void CloseBtn_Up() => _closeBtn.StateMachine.SendEvent("up");
        #endregion //GeneratedStateMachine_Methods

        public static class States
        {
            public const string Default = "default";
            public const string Show = "show";
            public const string Up = "up";
        }
        #endregion //GeneratedStateMachine


        /// <summary>
        /// This handler is async void because it is an event handler. Cancellation shows up either
        /// as OperationCanceledException, which is swallowed, or as an await that completes with
        /// the token already cancelled, which is checked next.
        /// </summary>
        private async void OnPopupShowed()
        {
            try
            {
                await _squirrelDialog.PostStateMachineEventAsync("show", _cts.Token);
                // If the popup was closed while the dialog animated, OnPopupClosed has cancelled
                // the token, and returning avoids a second Close.
                if (_cts.IsCancellationRequested)
                {
                    return;
                }
                Close();
            }
            catch (OperationCanceledException)
            {
                // ignored
            }
        }

        private void OnPopupClosed(bool result)
        {
            _cts.Cancel();
        }
 
        /// <summary>
        /// Each lookup searches under an earlier result: CoinsNumber sits under CoinsBalans, under
        /// coins, under coins_txt. Reordering them would search under a null parent.
        /// </summary>
        protected override void InitializeComponents()
        {
            _squirrelDialog = _sceneObject.FindById<ControlNode>("squirrelDialog");
            _squirrel = _squirrelDialog.FindById<RenderStatesNode>("squirrel");
            _coins_txt = _squirrelDialog.FindById<RenderStatesNode>("coins_txt");
            _closeBtn = _squirrelDialog.FindById<ButtonNode>("CloseBtn");
            _coins = _coins_txt.FindById<ContainerNode>("coins");
            _coinsBalans = _coins.FindById<ContainerNode>("CoinsBalans");
            _coinsNumber = _coinsBalans.FindById<BitmapTextNode>("CoinsNumber");
            base.InitializeComponents();
        }
        #endregion //GeneratedUiSections
    }

 
}
