/*
 * Opens the Slot311 progressive state popup through the machine popup manager in one of two modes,
 * both queued as a scattered blocking action coming from a spin. The plain mode passes the
 * provider's popup data unchanged to the update controller. The bonus mode fills the data with the
 * last puzzle as its point and a full progress value before handing it to the bonus controller.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot311.Config.Puzzle;
using Evtero;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot311.Progressive.StatePopup
{
    public class Slot311ProgressivePopupLauncher
    {
        private readonly Slot311ProgressiveCalculatorWrapper _calculatorWrapper;
        private readonly Slot311ProgressiveStatePopupDataProvider _popupDataProvider;
        private readonly Slot311PuzzleConfig _puzzlePuzzleConfig;
        private readonly IMachineOpenPopupManager _popupManager;
        

        public Slot311ProgressivePopupLauncher(
            Slot311ProgressiveStatePopupDataProvider popupDataProvider,
            IMachineOpenPopupManager popupManager,
            Slot311PuzzleConfig puzzlePuzzleConfig,
            Slot311ProgressiveCalculatorWrapper calculatorWrapper)
        {
            _popupDataProvider = popupDataProvider;
            _popupManager = popupManager;
            _puzzlePuzzleConfig = puzzlePuzzleConfig;
            _calculatorWrapper = calculatorWrapper;
        }
        
        /// <summary>
        /// The provider's data goes to the popup as is, and the Unit type argument means the popup
        /// gives back no result value.
        /// </summary>
        public Task OpenPopupAsync(CancellationToken token)
        {
            var popupDataProvider = _popupDataProvider.GetPopupData();

            return _popupManager.OpenPopupAsync<Slot311ProgressivePopupWithUpdateController, Slot311ProgressiveStatePopupDto,
                Unit>(popupDataProvider, token, BlockingActionCommandType.Scattered, true,
                source: BlockingActionSource.Spin);
        }
        
        /// <summary>
        /// Takes GetPopupDataWithUpdate rather than GetPopupData, then overrides the point and both
        /// progress fields before opening.
        /// </summary>
        public Task OpenPopupWithBonusAsync(CancellationToken token)
        {
            var data = _popupDataProvider.GetPopupDataWithUpdate();

            data.CurrentPoint = _puzzlePuzzleConfig.LastPuzzleId;
            var size = _calculatorWrapper.GetSizeByPoint(data.CurrentPoint);
            // CurrentProgress and ProgressSize both get the size of the last puzzle, so the DTO
            // describes a completely filled progress; for example, if GetSizeByPoint returns 8,
            // both fields are 8.
            data.CurrentProgress = size;
            data.ProgressSize = size;

            return _popupManager.OpenPopupAsync<Slot311ProgressivePopupWithBonusController, Slot311ProgressiveStatePopupDto,
                Unit>(data, token, BlockingActionCommandType.Scattered, true,
                source: BlockingActionSource.Spin);
        }
        
    }
    
    
}
