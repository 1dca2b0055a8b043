/*
 * Reports whether a stop has been pressed, as a read-only flag.
 */
namespace ZALVETIA.Machines.Slot.Slot.Slot383.FastStop
{
	public interface ISlotStopPressedProvider
	{
		bool HasStopPressed { get; }
	}
}
