using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Common.UI.UserInterface.Popups.ReSpin.SingleStructure.Start;
using ZALVETIA.Machines.Shared.Popups.ReSpins.Data.Start;

namespace ZALVETIA.Machines.Shared.Popups.ReSpins.Structures.SingleStructure.Base
{
    /// <summary>
    /// Opens a re-spins' start popup of the single structure over the slot: a machine's closing controller makes the
    /// popup (OnInitializeAsync, then InitializePopup) and says what its opening and its start button do; the popup's
    /// result comes once it is shown and closed.
    /// </summary>
    public abstract class SingleStructureReSpinsStartPopupControllerBase<TPopup> : ControllerWithResultBase<Unit>
        where TPopup : StartReSpinsPopup
    {
        private readonly IStageHolder _stageHolder;
        private readonly StartReSpinPopupDto _data;

        protected SingleStructureReSpinsStartPopupControllerBase(ISlotUiControlFactory slotUiControlFactory,
            StartReSpinPopupDto startReSpinPopupDto, IStageHolder stageHolder)
        {
            _stageHolder = stageHolder;
            _data = startReSpinPopupDto;
        }

        protected TPopup Popup { get; set; }

        /// <summary>The popup's re-spins and its opening and start button handed to the machine's controller.</summary>
        protected void InitializePopup(TPopup popup)
        {
            popup.SetReSpins(_data.ReSpinsCount);
            popup.OnOpened += OnPopupOpened;
            popup.StartButtonPressed += OnStartButtonPressed;
        }

        protected abstract Task OnPopupOpenedAsync(CancellationToken token);

        protected abstract Task OnStartButtonPressedAsync(CancellationToken token);

        private async void OnPopupOpened()
        {
            try
            {
                await OnPopupOpenedAsync(_stageHolder.CurrentStage.StageCancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async void OnStartButtonPressed()
        {
            try
            {
                await OnStartButtonPressedAsync(_stageHolder.CurrentStage.StageCancellationToken);
            }
            catch (OperationCanceledException)
            {
            }
        }

        protected override async void OnStart()
        {
            if (Popup != null)
                await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(Popup, _stageHolder.CurrentStage.StageCancellationToken);
            Complete(Unit.Nothing);
        }

        protected override void OnStop()
        {
            Popup?.Close();
        }

        protected override void OnDispose()
        {
            if (Popup == null)
                return;
            Popup.OnOpened -= OnPopupOpened;
            Popup.StartButtonPressed -= OnStartButtonPressed;
            Popup.Dispose();
        }
    }
}
