/*
 * Base for creators that build a Markup from count glyph lines starting at offset, fitted to a
 * width.
 */
using Evtero.Utils;


namespace Evtero.Glyph
{
	public abstract class AbstractMarkupCreator : AbstractItem
	{
		protected AbstractMarkupCreator(int type) : base(type)
		{
		}

		public abstract void CreateMarkup(GlyphLine[] tokens, float width, int offset, int count, out Markup markup);
	}
}
