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
		Bottom
	}
}
