/*
 * Renders a multi-line text block with glyphs produced by a TrueType glyph-map component that the
 * node holds. The property map forwards font name, size, sub-layer count, mode and stroke settings
 * to that component's Context, along with mode, stroke type and stroke radius for sub-layers 0 and
 * 1. On initialization the component is initialized and, when it yields a glyph map, that map
 * replaces the renderer's glyph map. On deinitialization the renderer's map is cleared before the
 * component is torn down.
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
    public class MultilineTtfTextNode : TextBlockRendererNode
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
        /// Shared static map built once for the type; GetPropertyMap returns it for every instance.
        /// </summary>
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<MultilineTtfTextNode, string>("FontName",
                (o, v) => o.TtfGlyphMapComponent.FontName = v,
                o => o.TtfGlyphMapComponent.FontName);
            map.Register<MultilineTtfTextNode, int>("FontSize",
                (o, v) => o.TtfGlyphMapComponent.Context.Size = v,
                o => o.TtfGlyphMapComponent.Context.Size);
            map.Register<MultilineTtfTextNode, int>("SubLayersCount",
                (o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v,
                o => o.TtfGlyphMapComponent.Context.SubLayersCount);
            // Enum-valued settings travel as int and are cast on set and get with no range check,
            // so callers must pass a defined TtfMode or StrokeType value.
            map.Register<MultilineTtfTextNode, int>("TtfMode",
                (o, v) => o.TtfGlyphMapComponent.Context.Mode = (TtfMode)v,
                o => (int)o.TtfGlyphMapComponent.Context.Mode);
            map.Register<MultilineTtfTextNode, int>("StrokeType",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (TtfFont.StrokeType)v,
                o => (int)o.TtfGlyphMapComponent.Context.StrokeType);
            map.Register<MultilineTtfTextNode, float>("StrokeRadius",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v,
                o => o.TtfGlyphMapComponent.Context.StrokeRadius);

            // Sub-layer setters use fixed indices; the registered names cover only layers 0 and 1,
            // whatever SubLayersCount is set to.
            map.Register<MultilineTtfTextNode, int>("TtfModeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(0, (TtfMode)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(0));
            map.Register<MultilineTtfTextNode, int>("StrokeTypeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(0, (TtfFont.StrokeType)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(0));
            map.Register<MultilineTtfTextNode, float>("StrokeRadiusLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(0, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(0));

            map.Register<MultilineTtfTextNode, int>("TtfModeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(1, (TtfMode)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerMode(1));
            map.Register<MultilineTtfTextNode, int>("StrokeTypeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(1, (TtfFont.StrokeType)v),
                o => (int)o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(1));
            map.Register<MultilineTtfTextNode, float>("StrokeRadiusLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(1, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(1));

            return TextBlockRendererNode.RegisterProperties(map);
        }

        public static readonly ComponentMap ComponentMap =
            RegisterComponents(new ComponentMap());

        protected static ComponentMap RegisterComponents(ComponentMap map)
        {
            // Registers the glyph-map component so it can be looked up through the node's
            // component map.
            map.Register<MultilineTtfTextNode, TtfGlyphMapComponent>((node) => node.TtfGlyphMapComponent);
            return AbstractNode.RegisterComponents(map);
        }

        /// <summary>
        /// Uses the first default tokenizer and the first default markup creator.
        /// </summary>
        public MultilineTtfTextNode(Game game, IContentManager manager)
            : this(game, manager, TokenizerCollection.DefaultTokenizer[0], MarkUpCollection.DefaultMarkup[0])
        {
        }
        public MultilineTtfTextNode(Game game, IContentManager manager, AbstractTokenizer tokenizer, AbstractMarkupCreator markupCreator)
            : base(game, new TextBlockRenderer(tokenizer, markupCreator), new ContentManagerGlyphMapSource(manager))
        {
            TtfGlyphMapComponent = new TtfGlyphMapComponent(manager);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // If the component produced no glyph map, the renderer keeps whatever glyph map it
            // already had.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
        }
        protected override async Task OnInitializeAsync()
        {
            // The async path builds the glyph map before base initialization, the reverse of the
            // synchronous order.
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
            // Cleared before the component is deinitialized, so the renderer holds no reference to
            // the map the component is tearing down.
            TextRenderer.GlyphMap = null;
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
