namespace Evtero.Utils
{
	/// <summary>
	/// The values are a sign of +1 or -1, so they can multiply an angle directly.
	/// </summary>
	public enum BendDirection
	{
		Positive = 1,
		Negative = -1,
		// The name the IK bone setup uses for the positive bend.
		Right = Positive
	}
}
