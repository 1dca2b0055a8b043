/*
 * Shows the line-win animations for the spin and then clears the drawn lines in every case. The
 * win-line action is built by WinLineActionFactory for ByLineWins and runs on the frame pulse with
 * the worker's token. Any exception, cancellation included, is logged with the current slot id
 * instead of being rethrown.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot421.Workers
{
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
using ZALVETIA.Machines.Slot.Slot.Slot421.Model;

    public class Slot421ScatterWinLinesWorker : IWorker
    {
        private readonly IFramePulse _framePulse;
        private readonly ICurrentSlotIdStorage _currentSlotIdStorage;
        private readonly WinLineActionFactory _winLineFactory;
        private readonly IReelsLinesObject _lineRenderer;
        private readonly IStageHolder _stageHolder;
        private Logger _logger = LogManager.Default.GetLogger(nameof(Slot421ScatterWinLinesWorker));

        public Slot421ScatterWinLinesWorker(IFramePulse framePulse, 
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
                // An already cancelled token returns before any lines are built, but the finally
                // block still runs the clear.
                if (token.IsCancellationRequested)
                    return;
              
                var lines = _winLineFactory.Create(WinLineActionType.ByLineWins);
                await _framePulse.StartActionSafeAsync(lines, token);
            }
            catch (Exception ex)
            {
                string errorMessage = $"{nameof(Slot421ScatterWinLinesWorker)}. Error occur in {_currentSlotIdStorage.CurrentSlotId} slot. Error message: {ex.Message}";
                _logger.Error(errorMessage, ex);
            }
            finally
            {
                // The clear runs on the current stage's token rather than the worker's token, so
                // lines are removed even when the worker's token ended the display.
                var lines = new ClearLinesAction(_lineRenderer);
                await _framePulse.StartActionSafeAsync(lines, _stageHolder.CurrentStage.StageCancellationToken);
            }
        }
    }
}
