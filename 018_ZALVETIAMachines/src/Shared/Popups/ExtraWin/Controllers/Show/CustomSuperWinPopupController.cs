/*
 * Opens CustomSuperWinPopup through ShowCustomExtraWinPopupController in place of the super-win
 * popup that SuperWinPopupController would show.
 */
using Slots.Common.BlockingAction;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Evtero;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show
{
    public class CustomSuperWinPopupController : SuperWinPopupController
    {
        /// <summary>
        /// Unlike the big-win and mega-win variants, this constructor takes no IFeaturesChecker,
        /// because the base constructor accepts only the win type and popup manager.
        /// </summary>
        public CustomSuperWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager)
            : base(winType, popupManager)
        {
        }
        
        protected override Task ShowPopupAsync(CancellationToken token)
        {
            return PopupManager.OpenPopupAsync<ShowCustomExtraWinPopupController<CustomSuperWinPopup>, Unit, Unit>(
                Unit.Nothing, token, BlockingActionCommandType.Popup, false, BlockingActionSource.PopupFlow);
        }
    }
}
