namespace Evtero.Renderers
{
	/// <summary>
	/// None means no vertical alignment is applied.
	/// </summary>
	public enum VAlignment
	{
		None,
		Top,
		Center,
		Bottom,
		// Upper-case names other versions use.
		TOP = Top,
		BOTTOM = Bottom
	}
}
