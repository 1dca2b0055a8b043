/*
 * Restores base-game icons and builds random regular-icon grids for the reels.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Slot.Slot.Slot414.Icons
{
	public interface ISlot414IconsReplacer
	{
		void SetBaseGameIcons();

		List<List<int>> GetRandomIcons();
	}
}
