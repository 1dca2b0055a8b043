/*
 * Returns "wild" for every icon and start animation and "default" for stopping, whatever the
 * index.
 */
using ReelsEngine;

namespace ZALVETIA.Machines.Slot.Slot.Slot58
{
	public class PhoenixWildNameConvention : IReelAnimationNameConvention
	{
		public string GetIconName(int iconIndex)
		{
			return "wild";
		}

		public string GetStartStateName(int animationNum)
		{
			return "wild";
		}

		public string GetStopStateName()
		{
			return "default";
		}
	}
}
