using System;

namespace Evtero.Glyph
{
	public partial class GlyphLineProvider
	{
		/// <summary>
		/// The text's glyphs from the glyph map, measured: glyphs are fetched again when the text or
		/// the map changed, and advances and bounds again when the parameters changed.
		/// </summary>
		public ref readonly GlyphLine GetGlyphLine()
		{
			if (_dirtyFlags != DirtyFlags.None)
			{
				DirtyFlags flags = _dirtyFlags;
				_dirtyFlags = DirtyFlags.None;
				if (_glyphMap == null || string.IsNullOrEmpty(_text))
				{
					_glyphLine.Count = 0;
					_glyphLine.Bounds = SizeF.Empty;
					_glyphLine.GlyphMap = _glyphMap;
					return ref _glyphLine;
				}
				if ((flags & DirtyFlags.Glyphs) != 0)
				{
					int layers = _glyphMap.SubLayersCount;
					if (_glyphLine.Glyphs.Length < _text.Length)
					{
						_glyphLine.Glyphs = new Glyph[_text.Length];
						_glyphLine.Advance = new Vector2D[_text.Length];
					}
					if (_glyphLine.SubGlyphs.GetLength(0) != layers || _glyphLine.SubGlyphs.GetLength(1) < _text.Length)
					{
						_glyphLine.SubGlyphs = new SubGlyph[layers, Math.Max(_text.Length, _glyphLine.Glyphs.Length)];
					}
					_glyphLine.GlyphMap = _glyphMap;
					_glyphLine.Color = Color.White;
					_glyphLine.Count = _glyphMap.GetGlyphs(_text, _glyphLine.Glyphs, _glyphLine.SubGlyphs);
				}
				TextUtils.CalculateGlyphLineBounds(ref _glyphLine, ref _parameters);
			}
			return ref _glyphLine;
		}
	}
}
