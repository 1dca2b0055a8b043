/*
 * Runs one free spins popup of the separate structure as a controller: initialization creates it
 * by the data's popup id, fills its texts and hooks its opening; start shows it modally and
 * completes when that show returns. Once open, it plays show, then idle (ended early by its button
 * where allowed), then hide, and closes itself; stop closes it early, and dispose unhooks and
 * releases it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers.SeparatePopups
{
    /// <summary>
    /// Opens a free spins popup of the separate popups' structure over the slot: shown, then closed by its button
    /// (where the structure has one, or by its idle's end, whichever is first) or by its idle's end, then hidden.
    /// </summary>
    public class FreeSpinsSeparatePopupController : ControllerWithResultBase<Unit>
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly FreeSpinsPopupDto _data;
        private FreeSpinsSeparatePopup _popup;

        public FreeSpinsSeparatePopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, FreeSpinsPopupDto data)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
            _data = data;
        }

        protected override async Task OnInitializeAsync()
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            _popup = await _controlFactory.CreateAndInitializeAsync<FreeSpinsSeparatePopup>(token, _data.PopupId);
            _popup.SetData(_data.FreeSpinsCount, _data.WinAmount);
            // Subscribed before start so the show, idle and hide sequence begins as soon as the
            // screen opens the popup.
            _popup.OnOpened += OnPopupOpened;
        }

        private async void OnPopupOpened()
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            try
            {
                await _popup.ShowAsync(token);
                // Idle is started without awaiting it, so the button can end the wait early.
                var idle = _popup.IdleAsync(token);
                // Example: ClosesByButton true but a scene with no button (HasButton false) falls
                // to the else branch and closes by idle's end only.
                if (_data.ClosesByButton && _popup.HasButton)
                {
                    // RunContinuationsAsynchronously keeps the button's click handler from running
                    // the hide sequence inline.
                    var pressed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                    Action onPressed = () => pressed.TrySetResult(true);
                    _popup.ButtonPressed += onPressed;
                    await Task.WhenAny(idle, pressed.Task);
                    _popup.ButtonPressed -= onPressed;
                }
                else
                {
                    await idle;
                }

                await _popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Closing in finally also runs when the stage token cancels a state, so the popup
                // never stays open after its sequence.
                _popup.Close();
            }
        }

        protected override async void OnStart()
        {
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            _popup?.Close();
        }

        protected override void OnDispose()
        {
            if (_popup == null)
                return;
            _popup.OnOpened -= OnPopupOpened;
            _popup.Dispose();
        }
    }
}
