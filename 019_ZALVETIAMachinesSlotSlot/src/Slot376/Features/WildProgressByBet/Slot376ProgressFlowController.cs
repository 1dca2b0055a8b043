/*
 * Runs the progress setup when the slot starts. It recalculates the active progress for the bet
 * and sizes the progress bar. If no progress is active yet, it offers the size selection popup and
 * applies the chosen length to the progress component. All work uses the current stage's
 * cancellation token, and failures are logged rather than passed to the caller.
 */
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using ZALVETIA.Machines.Slot.Slot.Slot261.SpinProgress;
using Evtero;
using Slots.Common.StagesBase;

namespace ZALVETIA.Machines.Slot.Slot.Slot376.Features.WildProgressByBet
{
    public class Slot376ProgressFlowController
    {
        private readonly IResponseProvider<SpinResponse> _responseProvider;
        private readonly Slot376ProgressComponent _progressComponent;
        private readonly ISlot261SpinProgressController _spinProgressController;
        private readonly IStageHolder _stageHolder;
        private readonly Slot376ProgressPopupController _progressPopupController;

        public Slot376ProgressFlowController(IResponseProvider<SpinResponse> responseProvider, Slot376ProgressComponent progressComponent, ISlot261SpinProgressController spinProgressController, IStageHolder stageHolder, Slot376ProgressPopupController progressPopupController)
        {
            _responseProvider = responseProvider;
            _progressComponent = progressComponent;
            _spinProgressController = spinProgressController;
            _stageHolder = stageHolder;
            _progressPopupController = progressPopupController;
        }

        public async Task RunFlow(bool start)
        {
            try
            {
                // Must run first, since the active progress flag checked below comes from it.
                _progressComponent.CalculateActiveProgressOnBet();
                if (start && _progressComponent.SlotInBaseGame())
                {
                    // The bar is sized from the component's size table at its stored index. This
                    // happens before the active check, so an already active progress still shows
                    // its stored size.
                    await _spinProgressController.ChangeProgressBarSizeAsync(
                        _progressComponent.Size[_progressComponent._progressBarSize],
                        _stageHolder.CurrentStage.StageCancellationToken);
                }
                // When a progress is already running, the button is disabled and no popup appears.
                if (_progressComponent._activeProgress)
                {
                    _progressComponent.DisableButton();
                    return;
                }
                // If Previous is null, the lifted comparison evaluates to false, so a start with
                // no previous response still reaches the popup.
                if (!start || !_progressComponent.SlotInBaseGame() || _responseProvider.Previous?.FreeSpins.Count > 0)
                {
                    return;
                }

                var result = await _progressPopupController.ShowPopup(_stageHolder.CurrentStage.StageCancellationToken);
                // 0 is what the popup returns after cancellation or failure, and it means no
                // selection was made.
                if (result == 0)
                {
                    return;
                }
                _progressComponent.ResetProgressBar();
                _progressComponent.UpdateProgressBarSize(result);
                _progressComponent.UpdateRequestParams();
            }
            catch (System.OperationCanceledException)
            {
            }
            catch (System.Exception ex)
            {
                Evtero.Dev.Log.Error(ex.Message ?? "");
            }
        }
    }
}
