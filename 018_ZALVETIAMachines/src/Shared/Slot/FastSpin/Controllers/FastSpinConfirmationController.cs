using System.Threading;
using System.Threading.Tasks;
using Evtero;
using ZALVETIA.Machines.Shared.Popups;
using ZALVETIA.Machines.Shared.SharedServices;

namespace ZALVETIA.Machines.Shared.Slot.FastSpin.Controllers
{
    /// <summary>
    /// The player confirms fast spins before they first play: the confirmation popup is shown until the player has
    /// confirmed once, which the slot's shared data keeps.
    /// </summary>
    public class FastSpinConfirmationController
    {
        /// <summary>The shared data's tag of the player's confirmation (an invented name).</summary>
        public const string ConfirmedTag = "IsFastSpinConfirmed";

        private readonly IMachineOpenPopupManager _popupManager;
        private readonly ISlotSharedDataStorage _sharedDataStorage;

        public FastSpinConfirmationController(IMachineOpenPopupManager popupManager, ISlotSharedDataStorage sharedDataStorage)
        {
            _popupManager = popupManager;
            _sharedDataStorage = sharedDataStorage;
        }

        public async Task<bool> ConfirmAsync(CancellationToken token)
        {
            if (_sharedDataStorage.Get(ConfirmedTag, false))
            {
                return true;
            }
            var confirmed = await _popupManager.OpenPopupAsync<FastSpinConfirmationPopupController, Unit, bool>(Unit.Nothing, token);
            _sharedDataStorage.Set(ConfirmedTag, confirmed);
            return confirmed;
        }
    }
}
