/*
 * Respin reel-state contract with a single synchronous reel cleanup method.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.ReSpins
{
    public interface ISlot414ReSpinReelStateController
    {
        void CleanReels();
    }
}
