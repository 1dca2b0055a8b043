/*
 * Replaces the popup that a big-win controller opens. The flow inherited from
 * BigWinPopupController is kept, and only ShowPopupAsync is overridden so that the popup manager
 * opens ShowCustomExtraWinPopupController for CustomBigWinPopup.
 */
using Slots.Common.BlockingAction;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Slots.Common.FeatureChecker;
using Evtero;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show
{
    public class CustomBigWinPopupController : BigWinPopupController
    {
        public CustomBigWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager, IFeaturesChecker featuresChecker)
            : base(winType, popupManager, featuresChecker)
        {
        }

        protected override Task ShowPopupAsync(CancellationToken token)
        {
            // The manager's task is returned directly, and the token is passed on unchanged. The
            // Unit type arguments with Unit.Nothing mean the popup gets no input and gives back no
            // result.
            return PopupManager.OpenPopupAsync<ShowCustomExtraWinPopupController<CustomBigWinPopup>, Unit, Unit>(
                Unit.Nothing, token, BlockingActionCommandType.Popup, false, BlockingActionSource.PopupFlow);
        }
    }
}
