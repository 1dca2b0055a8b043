using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Scene.Components;
using Evtero.Text;

namespace Evtero.Scene.V2
{
	/// <summary>
	/// Multiline text drawn with a TrueType glyph map; the font name, size, mode and stroke settings
	/// live on the TtfGlyphMapComponent context. The V2 counterpart of MultilineTtfTextNode.
	/// </summary>
	public class MultilineTtfTextSceneObject : MultilineTextRendererSceneObject
	{
		public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public static new readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

		public readonly TtfGlyphMapComponent TtfGlyphMapComponent;

		public override PropertyMap GetPropertyMap() => PropertyMap;

		public override ComponentMap GetComponentMap() => ComponentMap;

		protected new static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<MultilineTtfTextSceneObject, string>("FontName",
				(o, v) => o.TtfGlyphMapComponent.FontName = v,
				o => o.TtfGlyphMapComponent.FontName, null);
			map.Register<MultilineTtfTextSceneObject, int>("FontSize",
				(o, v) => o.TtfGlyphMapComponent.Context.Size = v,
				o => o.TtfGlyphMapComponent.Context.Size);
			map.Register<MultilineTtfTextSceneObject, int>("SubLayersCount",
				(o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v,
				o => o.TtfGlyphMapComponent.Context.SubLayersCount);
			// Enum values travel through the property map as int.
			map.Register<MultilineTtfTextSceneObject, int>("TtfMode",
				(o, v) => o.TtfGlyphMapComponent.Context.Mode = (TtfMode)v,
				o => (int)o.TtfGlyphMapComponent.Context.Mode);
			map.Register<MultilineTtfTextSceneObject, int>("StrokeType",
				(o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (TtfFont.StrokeType)v,
				o => (int)o.TtfGlyphMapComponent.Context.StrokeType);
			map.Register<MultilineTtfTextSceneObject, float>("StrokeRadius",
				(o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v,
				o => o.TtfGlyphMapComponent.Context.StrokeRadius);

			// Only sub-layers 0 and 1 are exposed as properties.
			for (var layer = 0; layer < 2; layer++)
			{
				var index = layer;
				map.Register<MultilineTtfTextSceneObject, int>("TtfModeLayer" + index,
					(o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(index, (TtfMode)v),
					o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(index));
				map.Register<MultilineTtfTextSceneObject, int>("StrokeTypeLayer" + index,
					(o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(index, (TtfFont.StrokeType)v),
					o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(index));
				map.Register<MultilineTtfTextSceneObject, float>("StrokeRadiusLayer" + index,
					(o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(index, v),
					o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(index));
			}

			return MultilineTextRendererSceneObject.RegisterProperties(map);
		}

		protected new static ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<MultilineTtfTextSceneObject, TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
			return SceneObject.RegisterComponents(map);
		}

		/// <summary>
		/// Defaults to the first registered tokenizer and markup creator.
		/// </summary>
		public MultilineTtfTextSceneObject(Game game, IContentManager manager)
			: this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
		{
		}

		public MultilineTtfTextSceneObject(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
			: base(game, tokenizer, markupCreator)
		{
			TtfGlyphMapComponent = new TtfGlyphMapComponent(manager);
		}

		/// <summary>
		/// The font is loaded after the base initializes; with no map loaded the renderer keeps the
		/// one it had.
		/// </summary>
		protected override void OnInitialize()
		{
			base.OnInitialize();
			TtfGlyphMapComponent.Initialize();
			if (TtfGlyphMapComponent.TtfGlyphMap != null)
				TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
		}

		/// <summary>
		/// The renderer drops its map before the component releases it.
		/// </summary>
		protected override void OnDeinitialize()
		{
			base.OnDeinitialize();
			TextRenderer.GlyphMap = null;
			TtfGlyphMapComponent.Deinitialize();
		}
	}
}
