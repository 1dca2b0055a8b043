/*
 * Does for mega wins what the big-win variant does for big wins. It keeps MegaWinPopupController's
 * behaviour and only routes ShowPopupAsync to a ShowCustomExtraWinPopupController for
 * CustomMegaWinPopup.
 */
using Slots.Common.BlockingAction;
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Core.ReelNetAPI;
using Slots.Common.FeatureChecker;
using Evtero;

namespace ZALVETIA.Machines.Shared.Popups.ExtraWin.Controllers.Show
{
	public class CustomMegaWinPopupController : MegaWinPopupController
	{
		public CustomMegaWinPopupController(ExtraWinType winType, IMachineOpenPopupManager popupManager, IFeaturesChecker featuresChecker)
			: base(winType, popupManager, featuresChecker)
		{
		}
		
		protected override Task ShowPopupAsync(CancellationToken token)
		{
			// The call mirrors the other custom extra-win controllers and differs only in the
			// popup type argument.
			return PopupManager.OpenPopupAsync<ShowCustomExtraWinPopupController<CustomMegaWinPopup>, Unit, Unit>(
				Unit.Nothing, token, BlockingActionCommandType.Popup, false, BlockingActionSource.PopupFlow);
		}
	}
}
