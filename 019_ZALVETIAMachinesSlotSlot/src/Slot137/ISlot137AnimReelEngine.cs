/*
 * Exposes two interval actions, named for disabling and for enabling the anim engine.
 */
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Slot.Slot.Slot137
{
	public interface ISlot137AnimReelEngine
	{
        AbstractIntervalAction DisableAnimEngine{ get; }
		AbstractIntervalAction EnableAnimEngine { get; }
	}
}
