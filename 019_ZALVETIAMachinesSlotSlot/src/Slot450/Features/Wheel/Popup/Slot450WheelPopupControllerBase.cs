/*
 * Creates the popup on initialization, using the current stage's token and the given id, lets a
 * subclass set it up, and shows it as a modal on start. When the popup reports it opened, a
 * separate sequence plays show, waits for idle or Closed, plays hide and closes it. The controller
 * completes with Unit.Nothing once the modal call returns or is cancelled.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    /// <summary>
    /// Opens a wheel bonus's popup over the slot, its scene named by the id it is given: shown, kept until it is
    /// closed (by its button, where it has one) or its idle ends, whichever is first, then hidden.
    /// </summary>
    public class Slot450WheelPopupControllerBase<TPopup, TId> : ControllerWithResultBase<Unit>
        where TPopup : Slot450WheelPopupBase
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly TId _id;
        private TPopup _popup;

        public Slot450WheelPopupControllerBase(ISlotUiControlFactory controlFactory, IStageHolder stageHolder, TId id)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
            _id = id;
        }

        protected override async Task OnInitializeAsync()
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(token, _id);
            // Subclass setup runs before OnOpened is hooked, so it is in place before the show
            // sequence can start.
            InitializePopup(_popup);
            _popup.OnOpened += OnPopupOpened;
        }

        protected virtual void InitializePopup(TPopup popup)
        {
        }

        private async void OnPopupOpened()
        {
            var token = _stageHolder.CurrentStage.StageCancellationToken;
            try
            {
                await _popup.ShowAsync(token);
                // Continuations run asynchronously, so a Closed raised from a button click does
                // not run the hide step inside that event's call.
                var closed = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                Action onClosed = () => closed.TrySetResult(true);
                _popup.Closed += onClosed;
                // Whichever ends first wins; the base popup never raises Closed, so for it only
                // the idle state ends the wait.
                await Task.WhenAny(_popup.IdleAsync(token), closed.Task);
                _popup.Closed -= onClosed;
                await _popup.HideAsync(token);
            }
            catch (OperationCanceledException)
            {
            }
            finally
            {
                // Runs on cancellation as well, so the popup is closed whether or not hide
                // finished.
                _popup.Close();
            }
        }

        protected override async void OnStart()
        {
            try
            {
                await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
            }
            catch (OperationCanceledException)
            {
            }

            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            // Null when the controller is stopped before initialization has created the popup.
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
