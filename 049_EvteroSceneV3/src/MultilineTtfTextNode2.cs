/*
 * Renders a layered multi-line text block whose glyphs come from a TrueType glyph-map component
 * held by the node. The property map forwards font name, size, sub-layer count, mode and stroke
 * settings to the component's Context, and exposes mode, stroke type and stroke radius for
 * sub-layers 0, 1 and 2 individually. Initializing the node initializes the component and, if a
 * glyph map results, installs it on TextRenderer. Deinitializing clears TextRenderer's glyph map
 * and then deinitializes the component.
 */
using System.Threading.Tasks;

using Evtero.Components;
using Evtero.Content;
using Evtero.Text;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Scene.Components;
using Evtero.Glyph;

namespace Evtero.Scene.V3
{
    public class MultilineTtfTextNode2 : LayeredTextBlockRendererNode
    {
        public readonly TtfGlyphMapComponent TtfGlyphMapComponent;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        public override ComponentMap GetComponentMap()
        {
            return ComponentMap;
        }

        /// <summary>
        /// Created once when the type is first used; every instance returns this same map from
        /// GetPropertyMap.
        /// </summary>
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        /// <summary>
        /// This node's names are registered first, then the layered text block node's own
        /// properties are added by the chained call at the end.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MultilineTtfTextNode2, string>("FontName",
                (o, v) => o.TtfGlyphMapComponent.FontName = v,
                o => o.TtfGlyphMapComponent.FontName);
            map.Register<MultilineTtfTextNode2, int>("FontSize",
                (o, v) => o.TtfGlyphMapComponent.Context.Size = v,
                o => o.TtfGlyphMapComponent.Context.Size);
            map.Register<MultilineTtfTextNode2, int>("SubLayersCount",
                (o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v,
                o => o.TtfGlyphMapComponent.Context.SubLayersCount);
            // TtfMode and StrokeType are stored as enums but exposed as int; the casts accept any
            // int without validation.
            map.Register<MultilineTtfTextNode2, int>("TtfMode",
                (o, v) => o.TtfGlyphMapComponent.Context.Mode = (TtfMode)v,
                o => (int)o.TtfGlyphMapComponent.Context.Mode);
            map.Register<MultilineTtfTextNode2, int>("StrokeType",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (TtfFont.StrokeType)v,
                o => (int)o.TtfGlyphMapComponent.Context.StrokeType);
            map.Register<MultilineTtfTextNode2, float>("StrokeRadius",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v,
                o => o.TtfGlyphMapComponent.Context.StrokeRadius);

            // Each group of three binds one fixed sub-layer index; indices 0 to 2 are covered,
            // independent of the value given to SubLayersCount.
            map.Register<MultilineTtfTextNode2, int>("TtfModeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(0, (TtfMode)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(0));
            map.Register<MultilineTtfTextNode2, int>("StrokeTypeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(0, (TtfFont.StrokeType)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(0));
            map.Register<MultilineTtfTextNode2, float>("StrokeRadiusLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(0, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(0));

            map.Register<MultilineTtfTextNode2, int>("TtfModeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(1, (TtfMode)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(1));
            map.Register<MultilineTtfTextNode2, int>("StrokeTypeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(1, (TtfFont.StrokeType)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(1));
            map.Register<MultilineTtfTextNode2, float>("StrokeRadiusLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(1, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(1));

            map.Register<MultilineTtfTextNode2, int>("TtfModeLayer2",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(2, (TtfMode)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(2));
            map.Register<MultilineTtfTextNode2, int>("StrokeTypeLayer2",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(2, (TtfFont.StrokeType)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(2));
            map.Register<MultilineTtfTextNode2, float>("StrokeRadiusLayer2",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(2, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(2));

            return LayeredTextBlockRendererNode.RegisterProperties(map);
        }

        public static readonly ComponentMap ComponentMap =
            RegisterComponents(new ComponentMap());

        protected static ComponentMap RegisterComponents(ComponentMap map)
        {
            // Makes the glyph-map component reachable through the component map; the AbstractNode
            // registration is chained afterwards.
            map.Register<MultilineTtfTextNode2, TtfGlyphMapComponent>((node) => node.TtfGlyphMapComponent);
            return AbstractNode.RegisterComponents(map);
        }

        /// <summary>
        /// Falls back to element 0 of the default tokenizer and markup collections.
        /// </summary>
        public MultilineTtfTextNode2(Game game, IContentManager manager)
            : this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
        {
        }
        public MultilineTtfTextNode2(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
            : base(game, tokenizer, markupCreator, new ContentManagerGlyphMapSource(manager))
        {
            // Created in the constructor, so the property setters have a Context to write to from
            // construction onward.
            TtfGlyphMapComponent = new TtfGlyphMapComponent(manager);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // A null map leaves the renderer's current glyph map in place.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
        }
        protected override async Task OnInitializeAsync()
        {
            // Here the component is initialized first and base initialization is awaited last,
            // unlike the synchronous method where base runs first.
            await TtfGlyphMapComponent.InitializeAsync();
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
            await base.OnInitializeAsync();
        }
        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // The renderer lets go of the glyph map before the component that supplied it is
            // deinitialized.
            TextRenderer.GlyphMap = null;
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
