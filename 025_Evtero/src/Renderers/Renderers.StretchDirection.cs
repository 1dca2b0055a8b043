namespace Evtero.Renderers
{
	/// <summary>
	/// Limits the direction in which a texture may be scaled.
	/// </summary>
	public enum StretchDirection
	{
		/// <summary>
		/// Scaling up and down are both allowed.
		/// </summary>
		Both,       // Текстура может быть растянута как вверх, так и вниз.
		/// <summary>
		/// The texture may shrink but never grows past its current size.
		/// </summary>
		DownOnly,   // Текстура может быть растянута только вниз, не выше текущего размера.
		/// <summary>
		/// The texture may grow but never shrinks below its current size.
		/// </summary>
		UpOnly,     // Текстура может быть растянута только вверх, не ниже текущего размера.
		// The lower-case name the scroll bar nodes use.
		both = Both
	}
}
