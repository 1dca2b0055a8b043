namespace Evtero
{
	/// <summary>
	/// Layout axis.
	/// </summary>
	public enum Direction
	{
		Horizontal,
		Vertical,
		// Axis names used by the scroll widgets and wheel events.
		X = Horizontal,
		Y = Vertical,
		// The lower-case names the V3 scroll nodes use.
		horizontal = Horizontal,
		vertical = Vertical,
		// A scroll bar built by default runs left to right, along the horizontal axis.
		Right = Horizontal
	}
}
