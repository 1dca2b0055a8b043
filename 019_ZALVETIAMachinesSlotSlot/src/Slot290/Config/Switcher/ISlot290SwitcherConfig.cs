/*
 * Exposes the list of slot switcher entries that configure mode switching.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot290.Config.Switcher
{
	public interface ISlot290SwitcherConfig
	{
		IList<SlotSwitcherConfig> SlotSwitchers { get; }
	}
}
