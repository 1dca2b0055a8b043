/*
 * Exposes the settings of a TextBlockRenderer as named properties on a text scene object. The
 * constructor builds the renderer from the given tokenizer and markup creator and hands it to the
 * base, which keeps it as TextRenderer; TextBlockRenderer casts it back. The static property map
 * is built once, and this class's entries go in before those of AbstractTextRendererSceneObject.
 */
using Evtero.Components;
using Evtero.Glyph;
using Evtero.Renderers;
using Evtero.Text;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// A text object that lays its text out as a block of lines (TextBlockRenderer), split by the
	/// tokenizer and styled by the markup creator; the V2 counterpart of TextBlockRendererNode.
	/// </summary>
	public class MultilineTextRendererSceneObject : AbstractTextRendererSceneObject
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap() => PropertyMap;

		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			// LineSpacing and LineSpacingF set the same value. The int getter truncates toward
			// zero, so a spacing of 2.7 reads back as 2.
			map.Register<MultilineTextRendererSceneObject, int>("LineSpacing", (o, v) => o.TextBlockRenderer.LineSpacing = v,
				o => (int)o.TextBlockRenderer.LineSpacing);
			map.Register<MultilineTextRendererSceneObject, float>("LineSpacingF", (o, v) => o.TextBlockRenderer.LineSpacing = v,
				o => o.TextBlockRenderer.LineSpacing);
			map.Register<MultilineTextRendererSceneObject, bool>("HorizontalClip", (o, v) => o.TextBlockRenderer.HorizontalClip = v,
				o => o.TextBlockRenderer.HorizontalClip);
			map.Register<MultilineTextRendererSceneObject, bool>("VerticalClip", (o, v) => o.TextBlockRenderer.VerticalClip = v,
				o => o.TextBlockRenderer.VerticalClip);
			map.Register<MultilineTextRendererSceneObject, bool>("VerticalJustify", (o, v) => o.TextBlockRenderer.VerticalJustify = v,
				o => o.TextBlockRenderer.VerticalJustify);
			map.Register<MultilineTextRendererSceneObject, bool>("HorizontalJustify", (o, v) => o.TextBlockRenderer.HorizontalJustify = v,
				o => o.TextBlockRenderer.HorizontalJustify);
			map.Register<MultilineTextRendererSceneObject, Size>("FormatBounds", (o, v) => o.TextBlockRenderer.FormatBounds = v,
				o => o.TextBlockRenderer.FormatBounds);
			// Markup and Tokenizer are set by an index into the default collections. The getter
			// instead returns the IntType of the creator in use, so the number read back equals
			// the number set only where that creator's collection index equals its IntType.
			map.Register<MultilineTextRendererSceneObject, int>("Markup",
				(o, v) => o.TextBlockRenderer.MarkupCreator = MarkUpCollection.DefaultMarkup[v],
				o => o.TextBlockRenderer.MarkupCreator.IntType);
			map.Register<MultilineTextRendererSceneObject, int>("Tokenizer",
				(o, v) => o.TextBlockRenderer.Tokenizer = TokenizerCollection.DefaultTokenizer[v],
				o => o.TextBlockRenderer.Tokenizer.IntType);
			map.Register<MultilineTextRendererSceneObject, bool>("BestFit", (o, v) => o.TextBlockRenderer.BestFit = v,
				o => o.TextBlockRenderer.BestFit);
			return AbstractTextRendererSceneObject.RegisterProperties(map);
		}

		public MultilineTextRendererSceneObject(Game game, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
			: base(game, new TextBlockRenderer(tokenizer, markupCreator))
		{
		}

		/// <summary>
		/// Casts the renderer handed to the base back to its block type.
		/// </summary>
		public TextBlockRenderer TextBlockRenderer => (TextBlockRenderer)TextRenderer;
	}
}
