/*
 * Extension that is true only when the plugin reports free spins and the result's scatterType is
 * "FREE_SPINS".
 */
using Slots.Common.API.Model.Machine;
using ZALVETIA.Machines.VideoSlot.VideoSlot;


namespace ZALVETIA.Machines.VideoSlot
{
	public static class SpinResultHelper
	{
		public static bool IsFreeSpinsWithoutScatter(this VideoSlotPlugin plugin, SpinResult spinResult)
		{
			return plugin.IsFreeSpins(spinResult)
				&& spinResult.scatterType == "FREE_SPINS";
		}
	}
	
}
