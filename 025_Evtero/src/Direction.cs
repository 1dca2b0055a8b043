namespace Evtero
{
	/// <summary>
	/// Layout axis.
	/// </summary>
	public enum Direction
	{
		Horizontal,
		Vertical
	}
}
