/*
 * Plays the paying-lines win animation for a spin and clears the drawn lines afterwards, whether
 * the animation finished, was skipped or failed. It creates the action from the factory and runs
 * it on the frame pulse with the worker's token. Cancellation is ignored, and other errors are
 * logged with the current slot id instead of being rethrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelsSceneObjects;
using ZALVETIA.Machines.Shared.Slot;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Actions.Lines;
using Evtero;
using Evtero.Ext;
using Slots.Common.StagesBase;
using XLog;

namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
    public class Slot421WinLinesWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ICurrentSlotIdStorage _currentSlotIdStorage;
        private XLog.Logger _logger = XLog.LogManager.Default.GetLogger ("Slot421WinLinesWorker", null);
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly IStageHolder _stageHolder;

        public Slot421WinLinesWorker(IFramePulse framePulse, 
            ICurrentSlotIdStorage currentSlotIdStorage,
            WinLineActionFactory winLineFactory,
            IReelsLinesObject lineRenderer,
            IStageHolder stageHolder)
        {
            _framePulse = framePulse;
            _currentSlotIdStorage = currentSlotIdStorage;
            _winLineFactory = winLineFactory;
            _lineRenderer = lineRenderer;
            _stageHolder = stageHolder;
        }

        public async Task DoWorkAsync(CancellationToken token)
        {
            try
            {
                // A token that is already cancelled skips the animation, but the finally block
                // still clears the lines.
                if (token.IsCancellationRequested)
                {
                    return;
                }

                var winLineAction = _winLineFactory.Create(WinLineActionType.PayingLines);
                await _framePulse.StartActionSafeAsync(winLineAction, token);
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                var message =
                    $"{nameof(Slot421WinLinesWorker)}. Error occur in ${_currentSlotIdStorage.CurrentSlotId} slot. Error message: ${exception.Message}";
                _logger.Error(message, exception);
            }
            finally
            {
                // The clear uses the stage token rather than the worker token, so it still runs
                // when the worker was cancelled.
                var clearWinLinesAction = new ClearLinesAction(_lineRenderer);
                await _framePulse.StartActionSafeAsync(clearWinLinesAction, _stageHolder.CurrentStage.StageCancellationToken);
            }
        }
    }
}
