/*
 * Renders layered text whose glyphs come from a TrueType font component. Registered properties
 * proxy font name, size, sub-layer count, mode, stroke type and stroke radius into
 * TtfGlyphMapComponent.Context. They also proxy per-layer mode, stroke type and stroke radius for
 * sub-layers 0 to 2. On initialization the component loads and its glyph map is handed to the
 * TextRenderer provided by LayeredTextRendererNode. On deinitialization the renderer's map is
 * cleared before the component is released.
 */
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Scene.Components;
using Evtero.TtfFont;

namespace Evtero.Scene.V3
{
    public class TtfTextNode2 : LayeredTextRendererNode
    {
        /// <summary>
        /// Shared by every instance. It is built once by the static RegisterProperties chain below.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        /// <summary>
        /// Maps the TtfGlyphMapComponent type to this node's component instance for GetComponentMap
        /// lookups.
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
            // FontName defaults to null. Size, SubLayersCount and the enum-backed settings default
            // to 0, and StrokeRadius to 0f.
            map.Register<TtfTextNode2, string>("FontName", (o, v) => o.TtfGlyphMapComponent.FontName = v, o => o.TtfGlyphMapComponent.FontName, (string) null);
            map.Register<TtfTextNode2, int>("FontSize", (o, v) => o.TtfGlyphMapComponent.Context.Size = v, o => o.TtfGlyphMapComponent.Context.Size, 0);
            map.Register<TtfTextNode2, int>("SubLayersCount", (o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v, o => o.TtfGlyphMapComponent.Context.SubLayersCount, 0);
            // TtfMode and StrokeType are exchanged as ints through the map and cast to their enums
            // when applied to the context.
            map.Register<TtfTextNode2, int>("TtfMode", (o, v) => o.TtfGlyphMapComponent.Context.Mode = (TtfMode) v, o => (int) o.TtfGlyphMapComponent.Context.Mode, 0);
            map.Register<TtfTextNode2, int>("StrokeType", (o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (StrokeType) v, o => (int) o.TtfGlyphMapComponent.Context.StrokeType, 0);
            map.Register<TtfTextNode2, float>("StrokeRadius", (o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v, o => o.TtfGlyphMapComponent.Context.StrokeRadius, 0f);

            // Example: setting "StrokeTypeLayer0" to 1 calls SetSubLayerStrokeType(0,
            // (StrokeType)1). The getter returns GetSubLayerStrokeType(0) cast to int.
            map.Register<TtfTextNode2, int>("TtfModeLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(0, (TtfMode) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(0), 0);
            map.Register<TtfTextNode2, int>("StrokeTypeLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(0, (StrokeType) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(0), 0);
            map.Register<TtfTextNode2, float>("StrokeRadiusLayer0", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(0, v), o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(0), 0f);

            map.Register<TtfTextNode2, int>("TtfModeLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(1, (TtfMode) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(1), 0);
            map.Register<TtfTextNode2, int>("StrokeTypeLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(1, (StrokeType) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(1), 0);
            map.Register<TtfTextNode2, float>("StrokeRadiusLayer1", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(1, v), o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(1), 0f);

            // Sub-layer 2 is exposed here in addition to 0 and 1. Index 2 is the highest one
            // reachable through the property map.
            map.Register<TtfTextNode2, int>("TtfModeLayer2", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(2, (TtfMode) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(2), 0);
            map.Register<TtfTextNode2, int>("StrokeTypeLayer2", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(2, (StrokeType) v), o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(2), 0);
            map.Register<TtfTextNode2, float>("StrokeRadiusLayer2", (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(2, v), o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(2), 0f);
            
            // Chains to LayeredTextRendererNode so its properties are appended to the same map.
            return LayeredTextRendererNode.RegisterProperties(map);
        }

        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            map.Register<TtfTextNode2, TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
            // Chains to AbstractNode's component registration after adding the glyph-map entry.
            return AbstractNode.RegisterComponents(map);
        }

        /// <summary>
        /// The base builds its own renderer, so TextRenderer is not chosen here.
        /// </summary>
        public TtfTextNode2(Game game, IContentManager contentManager) : base(game)
        {
            // Exists before initialization so property setters can configure its Context first.
            TtfGlyphMapComponent = new TtfGlyphMapComponent(contentManager);
        }

        protected override void OnInitialize()
        {
            // The synchronous path initializes the base before the font component.
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // The glyph map is assigned only when loading produced one. A null result leaves the
            // renderer's current map in place.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
        }

        protected override async Task OnInitializeAsync()
        {
            // The asynchronous path loads the font first, so the renderer has its glyph map when
            // base initialization runs.
            await TtfGlyphMapComponent.InitializeAsync();
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            await base.OnInitializeAsync();
        }

        protected override void OnDeinitialize()
        {
            // Base teardown runs first. The renderer then drops its reference, and only then is
            // the component that owns the map deinitialized.
            base.OnDeinitialize();
            TextRenderer.GlyphMap = null;
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
