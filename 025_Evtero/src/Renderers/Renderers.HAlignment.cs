namespace Evtero.Renderers
{
	/// <summary>
	/// None means no horizontal alignment is applied.
	/// </summary>
	public enum HAlignment
	{
		None,
		Left,
		Center,
		Right,
		// Upper-case names other versions use.
		LEFT = Left,
		CENTER = Center,
		RIGHT = Right
	}
}
