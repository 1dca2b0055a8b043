/*
 * Creates the end popup under PopupId, fills it with the re-spins' win and total count, and shows
 * it modally on the current stage's screen. When the popup reports that it has opened, a handler
 * plays its show, waits for its idle or its button, whichever comes first, then hides and closes
 * it. OnStart completes with Unit once the modal show returns, OnStop closes the popup, and
 * OnDispose unsubscribes from it and disposes it.
 */
using System;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.End;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.End;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SplitedPopups.End
{
    /// <summary>
    /// The re-spins' end popup of the split structure over the slot (its scene `end_respins`, as the single
    /// structure's): the re-spins' win and count, shown, then hidden at its idle's end or on its button, whichever is
    /// first; done when it has closed.
    /// </summary>
    public class SplitedPopupsReSpinsEndPopupController<TPopup> : ControllerWithResultBase<Unit>
        where TPopup : EndReSpinsPopup
    {
        public const string PopupId = "end_respins";

        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly EndReSpinPopupDto _data;
        /// <summary>
        /// Stays null until OnInitializeAsync runs, so OnStop and OnDispose check for null.
        /// </summary>
        private TPopup _popup;

        public SplitedPopupsReSpinsEndPopupController(ISlotUiControlFactory slotUiControlFactory, IStageHolder stageHolder,
            EndReSpinPopupDto reSpinPopupDto)
        {
            _controlFactory = slotUiControlFactory;
            _stageHolder = stageHolder;
            _data = reSpinPopupDto;
        }

        protected override async Task OnInitializeAsync()
        {
            _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(_stageHolder.CurrentStage.StageCancellationToken, PopupId);
            _popup.SetData(_data.WinAmount, _data.TotalReSpins);
            // The show, wait and hide sequence starts only from this event, so nothing plays
            // before the screen has opened the popup.
            _popup.OnOpened += OnPopupOpened;
        }

        private async void OnPopupOpened()
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            // RunContinuationsAsynchronously keeps the rest of the sequence from running inside
            // the button's event, and TrySetResult ignores every press after the first.
            var pressed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action onPressed = () => pressed.TrySetResult(true);
            _popup.ButtonPressed += onPressed;
            try
            {
                await _popup.ShowAsync(token);
                // Whichever of the two ends first moves on to hiding, and the other task is left
                // unawaited.
                await Task.WhenAny(_popup.IdleAsync(token), pressed.Task);
                await _popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs after the sequence finishes or a stage cancellation, so the popup is closed
                // either way and later presses no longer reach the handler.
                _popup.ButtonPressed -= onPressed;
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
