/*
 * Creates the confirmation popup during initialization and shows it as a modal on the current
 * stage when started. It then completes with the popup's boolean answer. Stopping closes the popup
 * with false, and disposal disposes it.
 */
using System.Threading.Tasks;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;
using ZALVETIA.Machines.Shared.Slot.FastSpin.UI;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers
{
    /// <summary>Shows the fast spins' confirmation over the slot; its result is the player's answer.</summary>
    public class FastSpinConfirmationPopupController : ControllerWithResultBase<bool>
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private FastSpinConfirmationPopup _popup;

        public FastSpinConfirmationPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
        }

        protected override async Task OnInitializeAsync()
        {
            _popup = await _controlFactory.CreateAndInitializeAsync<FastSpinConfirmationPopup>(_stageHolder.CurrentStage.StageCancellationToken);
        }

        protected override async void OnStart()
        {
            // OnStart is async void, so Complete runs only once the modal returns; it uses the
            // _popup that OnInitializeAsync created.
            var confirmed = await _stageHolder.CurrentStage.Screen.ShowModalPopupV3Async(_popup, _stageHolder.CurrentStage.StageCancellationToken);
            Complete(confirmed);
        }

        protected override void OnStop()
        {
            // The null checks here and in OnDispose cover a stop or a dispose that comes before
            // the popup was created.
            _popup?.Close(false);
        }

        protected override void OnDispose()
        {
            _popup?.Dispose();
        }
    }
}
