/*
 * Builds a free spins trigger popup from the slot's UI factory, choosing its scene by the data's
 * popup id. It hooks the popup's opened and start-button events to two async hooks that a subclass
 * supplies, then shows the popup modally on the current stage's screen. The controller completes
 * with Unit once that modal show returns. OnInitializeAsync must run before OnStart, because Popup
 * is set there. Stopping closes the popup, and disposing unhooks both handlers before disposing
 * it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Data;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Shared.Popups.FreeSpins.Structures.SeparatePopups.Base
{
    /// <summary>A separate popups' trigger popup: its start button.</summary>
    public interface ISeparatePopupsFreeSpinsTriggerPopup
    {
        event Action StartButtonPressed;
    }

    /// <summary>
    /// Opens a separate popups' free spins trigger popup over the slot, its scene by the data's popup id: the
    /// machine's controller says what it does once opened and as its start button is pressed; it is closed as the
    /// controller stops.
    /// </summary>
    public abstract class SeparatePopupsFreeSpinsTriggerPopupControllerBase<TPopup> : ControllerWithResultBase<Unit>
        where TPopup : PopupV3Layout<Unit>, ISeparatePopupsFreeSpinsTriggerPopup
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly FreeSpinsPopupDto _data;

        protected SeparatePopupsFreeSpinsTriggerPopupControllerBase(ISlotUiControlFactory controlFactory, IStageHolder stageHolder,
            FreeSpinsPopupDto data)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
            _data = data;
        }

        protected TPopup Popup { get; private set; }

        /// <summary>
        /// This is read on each access, so every hook gets the cancellation token of whichever
        /// stage is current at that moment.
        /// </summary>
        private CancellationToken Token => _stageHolder.CurrentStage.StageCancellationToken;

        protected override async Task OnInitializeAsync()
        {
            InitializePopup(await _controlFactory.CreateAndInitializeAsync<TPopup>(Token, _data.PopupId));
        }

        /// <summary>
        /// An override should call this base method, or Popup stays null and neither event reaches
        /// the hooks.
        /// </summary>
        protected virtual void InitializePopup(TPopup popup)
        {
            Popup = popup;
            popup.OnOpened += OnPopupOpened;
            popup.StartButtonPressed += OnStartButtonPressed;
        }

        protected abstract Task PopupOpenedAsync(CancellationToken token);

        protected abstract Task StartButtonPressedAsync(CancellationToken token);

        /// <summary>
        /// An event handler cannot return a task, so the hook is awaited here, and the popup does
        /// not wait for it.
        /// </summary>
        private async void OnPopupOpened()
        {
            await PopupOpenedAsync(Token);
        }

        private async void OnStartButtonPressed()
        {
            await StartButtonPressedAsync(Token);
        }

        /// <summary>
        /// Complete runs only after the modal show's task ends, so whoever awaits this controller
        /// resumes after the popup is done.
        /// </summary>
        protected override async void OnStart()
        {
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(Popup, Token);
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            // Popup is null if the controller stops before creation finished.
            Popup?.Close();
        }

        protected override void OnDispose()
        {
            // If creation never finished, there are no handlers to remove and no popup to dispose.
            if (Popup == null)
                return;
            Popup.OnOpened -= OnPopupOpened;
            Popup.StartButtonPressed -= OnStartButtonPressed;
            Popup.Dispose();
        }
    }
}
