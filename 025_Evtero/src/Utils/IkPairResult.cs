namespace Evtero.Utils
{
	/// <summary>
	/// Two-bone inverse kinematics result: parent and child angles plus scale.
	/// </summary>
	public struct IkPairResult
	{
		// Final bone rotation with given direction.
		public Vector2D Scale;

		// Angle for parent bone.
		public float Angle1;

		// Angle for child bone.
		public float Angle2;
	}
}
