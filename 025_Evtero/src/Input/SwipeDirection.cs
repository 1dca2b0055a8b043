namespace Evtero.Input
{
	/// <summary>
	/// Unknown while a swipe has not chosen a direction yet; None when it ended without one.
	/// </summary>
	public enum SwipeDirection
	{
		Unknown,
		None,
		Left,
		Right,
		Up,
		Down
	}
}
