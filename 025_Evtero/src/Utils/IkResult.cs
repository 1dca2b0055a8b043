namespace Evtero.Utils
{
	/// <summary>
	/// Single-bone inverse kinematics result.
	/// </summary>
	public struct IkResult
	{
		// Final bone rotation with given direction.
		public Vector2D Scale;

		// Angle for parent bone.
		public float Angle;
	}
}
