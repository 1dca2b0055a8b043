/*
 * Orders icon entries by vertical position, and only when positions tie and both entries have an
 * icon does it fall back to the icon's draw order.
 */
using System.Collections.Generic;

namespace ReelsEngine.ReelsSceneObjects
{
	internal class IconComparer : IComparer<IconsInfo>
	{
		public int Compare(IconsInfo x, IconsInfo y)
		{
			int result = x.Position.Y.CompareTo(y.Position.Y);
			if (result != 0 || x.Icon == null || y.Icon == null)
				return result;

			return x.Icon.DrawOrder.CompareTo(y.Icon.DrawOrder);
		}
	}
}
