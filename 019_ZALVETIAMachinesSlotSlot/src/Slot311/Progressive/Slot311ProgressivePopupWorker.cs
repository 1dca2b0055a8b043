/*
 * Runs as a worker after a regular spin. It compares the progressive provider's current total with
 * the previous one and records a changed total in the shared update holder. If an update is held,
 * it opens a popup through the launcher. The calculator decides whether the held total completes
 * the last puzzle, and that picks the bonus popup over the plain one.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Slot.WorkersInfra.Workers;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Progress;
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive
{
    /// <summary>
    /// After a regular spin: where its answer moved the puzzle progressive from what its popups last showed, the update waits
    /// to be shown; one waiting, the bonus popup opens where it completes the last puzzle, else the update's popup.
    /// </summary>
    public class Slot311ProgressivePopupWorker : IWorker
    {
        private readonly Slot311ProgressivePopupLauncher _launcher;
        private readonly Slot311ProgressiveProvider _progressiveProvider;
        private readonly Slot311RegularStateUpdateProgress _regularStateUpdateProgress;
        private readonly Slot311ProgressiveCalculatorWrapper _calculatorWrapper;
        private readonly Slot311PuzzleConfig _puzzleConfig;

        public Slot311ProgressivePopupWorker(Slot311ProgressivePopupLauncher launcher, Slot311ProgressiveProvider progressiveProvider,
            Slot311RegularStateUpdateProgress regularStateUpdateProgress, Slot311ProgressiveCalculatorWrapper calculatorWrapper,
            Slot311PuzzleConfig puzzleConfig)
        {
            _launcher = launcher;
            _progressiveProvider = progressiveProvider;
            _regularStateUpdateProgress = regularStateUpdateProgress;
            _calculatorWrapper = calculatorWrapper;
            _puzzleConfig = puzzleConfig;
        }

        public Task DoWorkAsync(CancellationToken token)
        {
            var current = _progressiveProvider.Current;
            // When the two totals are equal, nothing is recorded, and any update held from before
            // stays in place.
            if (current.currentProgress != _progressiveProvider.Previous.currentProgress)
                _regularStateUpdateProgress.SetProgress(current);
            var progress = _regularStateUpdateProgress.Progress;
            // Null means no update is held, so no popup opens and the worker finishes at once.
            if (progress == null)
                return Task.CompletedTask;
            // Example: steps [10, 25] and last puzzle id 1. A held total of 25 reaches step 25 and
            // opens the bonus popup; a total of 24 opens the update popup.
            return _calculatorWrapper.IsPointCompleted(_puzzleConfig.LastPuzzleId, progress.currentProgress)
                ? _launcher.OpenPopupWithBonusAsync(token)
                : _launcher.OpenPopupAsync(token);
        }
    }
}
