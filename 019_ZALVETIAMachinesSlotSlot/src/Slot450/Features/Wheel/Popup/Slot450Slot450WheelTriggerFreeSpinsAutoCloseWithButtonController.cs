/*
 * Opens the wheel-trigger free spins popup through the machine popup manager. It passes the DTO
 * that the start free spins data provider builds at call time, together with the PlayFromUILevelUp
 * blocking command type and the Icm source. The Unit result type means the popup returns no value.
 */
using System.Threading;
using System.Threading.Tasks;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.Popups.FreeSpins.Controllers;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Data;
using ZALVETIA.Machines.Slot.Slot.Slot450.Features.FreeSpin.Popups.Providers;
using Evtero;
using Slots.Common.BlockingAction;

namespace ZALVETIA.Machines.Slot.Slot.Slot450.Features.Wheel.Popup
{
    public class Slot450Slot450WheelTriggerFreeSpinsAutoCloseWithButtonController : ISlot450WheelFreeSpinStartPopupController, IFreeSpinStartPopupController
    {
        private readonly Slot450StartFreeSpinsPopupDataProvider _dataProvider;
        private readonly IMachineOpenPopupManager _popupManager;

        public Slot450Slot450WheelTriggerFreeSpinsAutoCloseWithButtonController(
            Slot450StartFreeSpinsPopupDataProvider dataProvider,
            IMachineOpenPopupManager popupManager)
        {
            _dataProvider = dataProvider;
            _popupManager = popupManager;
        }

        /// <summary>
        /// Serves both implemented interfaces; the popup data is fetched anew on each call rather
        /// than at construction, so it reflects the provider's state when the popup opens.
        /// </summary>
        public Task ShowPopupAsync(CancellationToken token)
        {
            return _popupManager.OpenPopupAsync<Slot450WheelTriggerFreeSpinsPopupController, Slot450StartFreeSpinsPopupDto, Unit>(_dataProvider.GetPopupData(),
                                    token,
                                    BlockingActionCommandType.PlayFromUILevelUp,
                                    true,
                                    BlockingActionSource.Icm);
        }
    }
}
