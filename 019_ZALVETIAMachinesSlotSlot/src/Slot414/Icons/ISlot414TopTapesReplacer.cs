/*
 * Contract for replacing the free-spins engine's top tapes, implemented by
 * Slot414TopTapesReplacer.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
	public interface ISlot414TopTapesReplacer
	{
		void ReplaceTopTapesFreeSpins();
	}
}
