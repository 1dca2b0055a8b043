/*
 * Controller that runs the mini-game choice popup and completes after the modal show returns.
 * OnInitializeAsync creates the popup with the current stage's cancellation token, hooks its
 * OnOpened event and sets its mode to the configured free-spins mode id. When the popup opens,
 * OnPopupOpened waits for SelectionPressed and stores the index in shared storage under
 * "MiniGameChoice". It then requests a spin, pushes the response into the response holder, and
 * finally closes the popup. OnStart shows the popup as a modal snapshot and completes with
 * Unit.Nothing once that call returns. It does nothing if initialization left no popup. OnDispose
 * unhooks the handler and disposes the popup.
 */
using System;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.BaseGame.GameStateMachine;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Shared.SharedServices;
using Evtero;
using Evtero.Components;
using Slots.Common.Controllers;
using Slots.Common.Helpers;
using Slots.Common.Machines.Resources;
using Slots.Common.Screen;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot451.MiniGame
{
    public class Slot451MiniGameSelectionPopupController<TPopup> : ControllerWithResultBase
        where TPopup : Slot451MiniGamePopup
    {
        private readonly IStageHolder _stageHolder;
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly ISpinRequestor<SpinResponse> _spinRequester;
        private readonly ISlotSharedDataStorage _sharedDataStorage;
        private readonly ResponseHolder<SpinResponse> _responseHolder;

        /// <summary>
        /// Stays null if creation was cancelled. OnStart and OnDispose both check for that.
        /// </summary>
        private TPopup _popup;
        private readonly int _freeSpinsModeId;

        public Slot451MiniGameSelectionPopupController(
            IStageHolder stageHolder,
            ISlotUiControlFactory controlFactory,
            ISpinRequestor<SpinResponse> spinRequester,
            ISlotSharedDataStorage sharedDataStorage,
            ResponseHolder<SpinResponse> responseHolder,
            int freeSpinsModeId
        )
        {
            _stageHolder = stageHolder;
            _controlFactory = controlFactory;
            _spinRequester = spinRequester;
            _sharedDataStorage = sharedDataStorage;
            _responseHolder = responseHolder;
            _freeSpinsModeId = freeSpinsModeId;
        }

        protected override async Task OnInitializeAsync()
        {
            // Cancellation while the popup is created is swallowed, which leaves _popup null.
            try
            {
                var token = _stageHolder.CurrentStage.StageCancellationToken;

                _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(token);

                InitializePopup(_popup);
            }
            catch (OperationCanceledException)
            {
                // pass
            }
        }

        private void InitializePopup(TPopup popup)
        {
            popup.OnOpened += OnPopupOpened;
            // Uses the _popup field, which holds the same object as the popup parameter because it
            // was assigned just before this call.
            _popup.SetMode(_freeSpinsModeId);
        }

        private async void OnPopupOpened()
        {
            try
            {
                // The wait uses the stage token read at this moment. Cancelling it ends the wait
                // with OperationCanceledException, which skips the storage and spin steps.
                int selection = await TaskHelpers.FromEvent<int>(
                    e => { _popup.SelectionPressed += e; },
                    e => { _popup.SelectionPressed -= e; },
                    _stageHolder.CurrentStage.StageCancellationToken);

                // The stored value is the button index, 0 or 1, under the key "MiniGameChoice".
                _sharedDataStorage.Set("MiniGameChoice", selection);

                await ProcessSelectionAsync(selection, _stageHolder.CurrentStage.StageCancellationToken);
            }
            catch (OperationCanceledException)
            {
                // pass
            }
            finally
            {
                // The popup is closed after the response is pushed or after cancellation.
                _popup.Close();
            }
        }

        private async Task ProcessSelectionAsync(int selection, System.Threading.CancellationToken token)
        {
            // A stage that is already cancelled sends no spin request.
            if (token.IsCancellationRequested) return;

            // DoRequest is given no token, so once the request is sent the stage token does not
            // stop it.
            var response = await _spinRequester.DoRequest();
            _responseHolder.PushResponse(response);
        }

        /// <summary>
        /// Completion waits for the modal show to return. With no popup, Complete is never called
        /// from here.
        /// </summary>
        protected override async void OnStart()
        {
            if (_popup is null) return;

            await _stageHolder.CurrentStage.Screen.ShowModalSnapshotPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);

            Complete(Unit.Nothing);
        }

        protected override void OnStop() { }

        /// <summary>
        /// Unhooking before Dispose keeps the disposed popup from calling OnPopupOpened.
        /// </summary>
        protected override void OnDispose()
        {
            if (_popup != null)
            {
                _popup.OnOpened -= OnPopupOpened;
                _popup.Dispose();
            }
        }
    }
}
