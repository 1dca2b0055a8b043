/*
 * Holds a screen position with optional horizontal and vertical radii and an outgoing tangent
 * value, built through chained constructors that leave any field they do not set at zero.
 */
using System.Runtime.CompilerServices;

namespace ZALVETIA.Machines.VideoSlot.LinesEngine
{
	internal class ScreenPoint
	{
		protected internal ScreenPoint(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public ScreenPoint(int x, int y, int radiusX, int radiusY) : this(x, y)
		{
			this.radiusX = radiusX;
			this.radiusY = radiusY;
		}

		/// <summary>
		/// Chains through the four-argument constructor, so the radii are set before tangentOut.
		/// </summary>
		protected internal ScreenPoint(int x, int y, int radiusX, int radiusY, int tangentOut) : this(x, y, radiusX, radiusY)
		{
			this.tangentOut = tangentOut;
		}

		public override string ToString()
		{
			return string.Concat(new object[]
			{
				"ScreenPoint[x=",
				this.x,
				", y=",
				this.y,
				" | radX=",
				this.radiusX,
				", radY=",
				this.radiusY,
				", tanOut=",
				this.tangentOut,
				"]"
			});
		}

		public int radiusX;

		/// <summary>
		/// Can only be assigned in a constructor, so the two-argument constructor leaves it at
		/// zero.
		/// </summary>
		public readonly int radiusY;

		public int x;

		public int y;

		public int tangentOut;
	}
}
