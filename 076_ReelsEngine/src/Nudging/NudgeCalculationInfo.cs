/*
 * Holds an enumeration offset and a velocity as two public fields.
 */
using Evtero;

namespace ReelsEngine.Nudging
{
	public class NudgeCalculationInfo
	{
		public uint EnumerationOffset;
		public Vector2D Velocity;
	}
}
