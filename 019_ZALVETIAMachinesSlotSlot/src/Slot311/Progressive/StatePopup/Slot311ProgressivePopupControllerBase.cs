using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    /// <summary>
    /// Slot311's puzzle popups' controller: its popup made over the slot and set to the data it is opened with; its run, the
    /// subclass's, stops on StopToken, cancelled as the controller is stopped or, while the popup's events are heard, as its
    /// close button is pressed.
    /// </summary>
    public abstract class Slot311ProgressivePopupControllerBase : ControllerWithResultBase<Unit>
    {
        protected readonly IStageHolder _stageHolder;
        private readonly ISlotUiControlFactory _slotUiControlFactory;
        private readonly Slot311ProgressiveStatePopupDto _popupDto;
        private readonly CancellationTokenSource _stop = new CancellationTokenSource();
        protected Slot311ProgressiveStatePopup _popup;

        protected Slot311ProgressivePopupControllerBase(ICurrentSlotIdStorage slotIdStorage, IStageHolder stageHolder,
            ISlotUiControlFactory slotUiControlFactory, Slot311ProgressiveStatePopupDto popupDto)
        {
            _stageHolder = stageHolder;
            _slotUiControlFactory = slotUiControlFactory;
            _popupDto = popupDto;
        }

        protected CancellationToken StopToken => _stop.Token;

        protected override async Task OnInitializeAsync()
        {
            _popup = await _slotUiControlFactory.CreateAndInitializeAsync<Slot311ProgressiveStatePopup>(_stageHolder.CurrentStage.StageCancellationToken);
            _popup.SetPuzzle(_popupDto);
        }

        protected void SubscribePopupEvents()
        {
            _popup.CloseClicked += OnCloseClicked;
        }

        protected void UnsubscribePopupEvents()
        {
            _popup.CloseClicked -= OnCloseClicked;
        }

        private void OnCloseClicked()
        {
            _stop.Cancel();
        }

        protected override void OnStop()
        {
            _stop.Cancel();
        }

        protected override void OnDispose()
        {
            _stop.Cancel();
            if (_popup == null)
                return;
            UnsubscribePopupEvents();
            _popup.Dispose();
        }
    }
}
