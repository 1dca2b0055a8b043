/*
 * Plain holder of position, velocity and offset vectors for braking calculations.
 */
using Evtero;

namespace ReelsEngine.Components
{
	public class BrakingCalculationInfo
	{
		public Vector2D Position { get; set; }

		public Vector2D Velocity { get; set; }

		public Vector2D Offset { get; set; }
	}
}
