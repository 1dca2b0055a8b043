/*
 * Picks the icon movement controller for the current spin: the one flagged as extended grid mode
 * when the spin response reports free spins, and the other one otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using ZALVETIA.Machines.Core.ReelNetAPI;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins.Sticky.IconMovement
{
    public class Slot414IconMovementProvider : ISlot414IconMovementProvider
    {
        private readonly IResponseProvider<SpinResponse> _spinResponseProvider;
        private Dictionary<bool, ISlot414ReelAreaIconMovementController> _iconMovementControllers;

        public Slot414IconMovementProvider(IResponseProvider<SpinResponse> spinResponseProvider, IList<ISlot414ReelAreaIconMovementController> iconMovementControllers)
        {
            _spinResponseProvider = spinResponseProvider;
            // Keys the controllers by their mode flag. Two controllers with the same flag make
            // ToDictionary throw, and a missing mode makes the lookup throw KeyNotFoundException.
            _iconMovementControllers = iconMovementControllers.ToDictionary(x => x.IsExtendedGridMode);
        }

        public ISlot414ReelAreaIconMovementController GetIconMovementController()
        {
            return _iconMovementControllers[_spinResponseProvider.Current.TotalFreeSpins > 0];
        }
    }
}
