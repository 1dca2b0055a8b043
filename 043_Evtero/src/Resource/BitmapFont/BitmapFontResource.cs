using System.Collections.Generic;

namespace Evtero.Resource.BitmapFont
{
	/// <summary>
	/// A bitmap font as stored: the glyph rectangles in its texture, the sub-glyph layers (one row
	/// a layer, one column a glyph), the kerning amounts keyed by (first &lt;&lt; 16) | second,
	/// and the line metrics. TextureName is resolved by the reader against the font's own place.
	/// </summary>
	public class BitmapFontResource
	{
		public string TextureName;
		public GlyphResource[] Glyphs;
		public SubGlyphResource[,] SubGlyphs;
		public IDictionary<uint, int> Kernings;
		public int LineHeight;
		public int BaseLine;
	}
}
