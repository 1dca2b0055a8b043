/*
 * Builds the popup's data from a total. The calculator finds the puzzle the total falls in, the
 * pieces held in it and that puzzle's size. One method uses the current total; the other prefers
 * an update held from a regular spin, so the popup starts from that total.
 */
using ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.Progress;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    /// <summary>
    /// Slot311's puzzle popup's data: the puzzle its progressive fills and the pieces it holds, as the progressive stands, or
    /// as the regular spin's update that waits to be shown left it.
    /// </summary>
    public class Slot311ProgressiveStatePopupDataProvider
    {
        private readonly Slot311ProgressiveProvider _progressiveProvider;
        private readonly Slot311ProgressiveCalculatorWrapper _calculatorWrapper;
        private readonly Slot311RegularStateUpdateProgress _regularStateUpdateProgress;

        public Slot311ProgressiveStatePopupDataProvider(Slot311ProgressiveProvider progressiveProvider,
            Slot311ProgressiveCalculatorWrapper calculatorWrapper, Slot311RegularStateUpdateProgress regularStateUpdateProgress)
        {
            _progressiveProvider = progressiveProvider;
            _calculatorWrapper = calculatorWrapper;
            _regularStateUpdateProgress = regularStateUpdateProgress;
        }

        public Slot311ProgressiveStatePopupDto GetPopupData()
        {
            return Create(_progressiveProvider.Current.currentProgress);
        }

        public Slot311ProgressiveStatePopupDto GetPopupDataWithUpdate()
        {
            return Create((_regularStateUpdateProgress.Progress ?? _progressiveProvider.Current).currentProgress);
        }

        private Slot311ProgressiveStatePopupDto Create(int progress)
        {
            // Example: steps [10, 25] and a total of 14 give point 1, 14 - 10 = 4 pieces and a
            // size of 25 - 10 = 15. A total past the last step stays on the last point, with its
            // pieces capped at that puzzle's size.
            var point = _calculatorWrapper.GetPointByProgress(progress);
            return new Slot311ProgressiveStatePopupDto
            {
                CurrentPoint = point,
                CurrentProgress = _calculatorWrapper.GetProgressInPoint(point, progress),
                ProgressSize = _calculatorWrapper.GetSizeByPoint(point)
            };
        }
    }
}
