namespace Evtero
{
	/// <summary>
	/// Vertical metrics of a font at its current size, in pixels: line height, ascender and
	/// descender (negative, below the baseline), the baseline from the top of a line, the
	/// underline position and thickness.
	/// </summary>
	public struct FontMetrics
	{
		public int LineHeight;
		public int Ascender;
		public int Descender;
		public int BaseLine;
		public int UnderLine;
		public float LineThickness;
	}
}
