/*
 * Carries a set of wheel items for a replay, optionally with a type, value and index copied from a
 * bonus boost item.
 */
using System.Collections.Generic;

namespace ZALVETIA.Machines.Minigame.MiniGame166
{
	internal class BoostReplayData
	{
		public IList<WheelItem> Wheels { get; }
		public string BoostType { get; }
		public double BoostValue { get; }
		public int Index { get; }

		/// <summary>
		/// Leaves BoostType null and BoostValue and Index at zero.
		/// </summary>
		public BoostReplayData(IList<WheelItem> wheels)
		{
			Wheels = wheels;
		}

	    public BoostReplayData(IList<WheelItem> wheels, MiniGame166BonusBoostItem boostItem)
	        : this(wheels)
	    {
	        BoostType = boostItem.BoostType;
	        BoostValue = boostItem.BoostValue;
	        Index = boostItem.Index;
	    }
	}
}
