/*
 * Renders a single-line text node whose glyphs come from a TrueType font component. Registered
 * properties proxy font name, size, sub-layer count, mode, stroke type and stroke radius. They
 * also proxy per-layer overrides for sub-layers 0 and 1, all into TtfGlyphMapComponent.Context.
 * Initialization loads the component and installs its glyph map into the TextLineRenderer supplied
 * to the base. Deinitialization clears the map before unloading the component.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Scene.Components;
using Evtero.TtfFont;

namespace Evtero.Scene.V3
{
    public class TtfTextNode : TextRendererNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        /// <summary>
        /// Lets the glyph-map component be looked up by type through GetComponentMap.
        /// </summary>
        public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

        public readonly TtfGlyphMapComponent TtfGlyphMapComponent;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public override ComponentMap GetComponentMap()
        {
            return ComponentMap;
        }

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // FontName defaults to null. The int properties TtfMode and StrokeType are stored as
            // ints and cast to their enums on set.
            map.Register<TtfTextNode, string>("FontName", (o, v) => o.TtfGlyphMapComponent.FontName = v, o => o.TtfGlyphMapComponent.FontName, (string) null);
            map.Register<TtfTextNode, int>("FontSize", (o, v) => o.TtfGlyphMapComponent.Context.Size = v, o => o.TtfGlyphMapComponent.Context.Size, 0);
            map.Register<TtfTextNode, int>("SubLayersCount", (o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v, o => o.TtfGlyphMapComponent.Context.SubLayersCount, 0);
            map.Register<TtfTextNode, int>("TtfMode", (o, v) => o.TtfGlyphMapComponent.Context.Mode = (TtfMode) v, o => (int) o.TtfGlyphMapComponent.Context.Mode, 0);
            map.Register<TtfTextNode, int>("StrokeType", (o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (StrokeType) v, o => (int) o.TtfGlyphMapComponent.Context.StrokeType, 0);
            map.Register<TtfTextNode, float>("StrokeRadius", (o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v, o => o.TtfGlyphMapComponent.Context.StrokeRadius, 0f);
            
            // Example: setting "TtfModeLayer0" to 2 calls SetSubLayerMode(0, (TtfMode)2). Reading
            // it back casts the stored mode to int.
            map.Register<TtfTextNode, int>("TtfModeLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(0, (TtfMode) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(0), 0);
            map.Register<TtfTextNode, int>("StrokeTypeLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(0, (StrokeType) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(0), 0);
            map.Register<TtfTextNode, float>("StrokeRadiusLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(0, v), o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(0), 0f);

            // Same three settings for sub-layer 1. Only indices 0 and 1 are exposed here,
            // independent of the SubLayersCount value.
            map.Register<TtfTextNode, int>("TtfModeLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(1, (TtfMode) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(1), 0);
            map.Register<TtfTextNode, int>("StrokeTypeLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(1, (StrokeType) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(1), 0);
            map.Register<TtfTextNode, float>("StrokeRadiusLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(1, v), o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(1), 0f);
            
            // Chains to TextRendererNode, so inherited text properties join the same map after
            // these entries.
            return TextRendererNode.RegisterProperties(map);
        }

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            map.Register<TtfTextNode, TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
            return AbstractNode.RegisterComponents(map);
        }

        public TtfTextNode(Game game, IContentManager contentManager) : base(game, new Renderers.TextLineRenderer())
        {
            // Created in the constructor so the registered property setters can write into its
            // Context before initialization.
            TtfGlyphMapComponent = new TtfGlyphMapComponent(contentManager);
        }

        protected override void OnInitialize()
        {
            // The base is initialized first on the synchronous path. The async path below reverses
            // this order.
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // The glyph map is assigned only when the component produced one. Otherwise the
            // renderer keeps whatever map it already had.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
        }

        protected override async Task OnInitializeAsync()
        {
            // The font loads before base initialization, so the renderer already has its glyph map
            // when the base async setup runs.
            await TtfGlyphMapComponent.InitializeAsync();
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // The renderer drops its reference before the component that owns the glyph map is
            // deinitialized.
            TextRenderer.GlyphMap = null;
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
