/*
 * Creates the start popup through the control factory with the current stage's token, shows it
 * modally on the stage's screen, and completes with Unit when that show returns. Once the popup
 * has opened, it is given the re-spins count. OnStop closes the popup, and OnDispose unsubscribes
 * from it and disposes it.
 */
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups;
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SplitedPopups.Start
{
    /// <summary>
    /// The re-spins' start popup of the split structure over the slot: once opened it is given the spin's re-spins,
    /// all of them still to play (the popup then waits for its start button); done when it has closed.
    /// </summary>
    public class SplitedPopupsReSpinsStartPopupController<TPopup> : ControllerWithResultBase<Unit>
        where TPopup : PopupV3Layout<Unit>, IStartReSpinPopup
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private readonly StartReSpinPopupDto _data;
        /// <summary>
        /// Stays null until OnInitializeAsync runs, and OnStop and OnDispose check for that.
        /// </summary>
        private TPopup _popup;

        public SplitedPopupsReSpinsStartPopupController(ISlotUiControlFactory slotUiControlFactory, IStageHolder stageHolder,
            StartReSpinPopupDto reSpinPopupDto)
        {
            _controlFactory = slotUiControlFactory;
            _stageHolder = stageHolder;
            _data = reSpinPopupDto;
        }

        protected override async Task OnInitializeAsync()
        {
            // Unlike the end controller, this passes no popup id to the factory.
            _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(_stageHolder.CurrentStage.StageCancellationToken);
            _popup.OnOpened += OnPopupOpened;
        }

        private void OnPopupOpened()
        {
            // The same count goes in both arguments, so a DTO count of 3 gives Init(3, 3).
            _popup.Init(_data.ReSpinsCount, _data.ReSpinsCount);
        }

        protected override async void OnStart()
        {
            await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
            // Runs only after the modal show returns, so the result is never set while the popup
            // is still showing.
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
