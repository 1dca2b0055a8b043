/*
 * Runs one custom extra-win popup as a controller: initialization creates the popup with the
 * current stage's token, start shows it as a modal popup and completes when that show returns,
 * stop closes it and dispose releases it.
 */
using System.Threading.Tasks;
using Evtero;
using Slots.Common.Controllers;
using Slots.Common.Machines.Resources;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show
{
    /// <summary>Shows an extra win's custom popup over the slot; done when the popup has played and closed.</summary>
    public class ShowCustomExtraWinPopupController<TPopup> : ControllerWithResultBase<Unit>
        where TPopup : CustomExtraWinPopup
    {
        private readonly ISlotUiControlFactory _controlFactory;
        private readonly IStageHolder _stageHolder;
        private TPopup _popup;

        public ShowCustomExtraWinPopupController(ISlotUiControlFactory controlFactory, IStageHolder stageHolder)
        {
            _controlFactory = controlFactory;
            _stageHolder = stageHolder;
        }

        protected override async Task OnInitializeAsync()
        {
            // Created before start, since OnStart hands this popup to the screen.
            _popup = await _controlFactory.CreateAndInitializeAsync<TPopup>(_stageHolder.CurrentStage.StageCancellationToken);
        }

        /// <summary>
        /// Since this is async void, callers can't await it; the controller's result arrives only
        /// through Complete once the modal show returns.
        /// </summary>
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
            _popup?.Dispose();
        }
    }
}
