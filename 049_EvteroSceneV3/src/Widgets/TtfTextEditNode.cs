/*
 * Text edit node whose glyph map comes from a TrueType glyph map component built on the given
 * content manager. FontName and FontSize are exposed as properties that write straight into the
 * component, and the component is registered in the component map. Initialization sets up the
 * component and, when the component yields a glyph map, installs it on the line renderer.
 * Deinitialization removes the map and tears the component down.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Glyph;
using Evtero.Scene.Components;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class TtfTextEditNode : AbstractTextEditNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public new static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());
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
            map.Register<TtfTextEditNode, string>(
                "FontName",
                (o, v) => o.TtfGlyphMapComponent.FontName = v,
                o => o.TtfGlyphMapComponent.FontName
            );
            map.Register<TtfTextEditNode, int>(
                "FontSize",
                (o, v) => o.TtfGlyphMapComponent.Context.Size = v,
                o => o.TtfGlyphMapComponent.Context.Size
            );
            return AbstractTextEditNode.RegisterProperties(map);
        }
        protected static new ComponentMap RegisterComponents(ComponentMap map)
        {
            map.Register<TtfTextEditNode, TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
            return ControlNode.RegisterComponents(map);
        }
        public TtfTextEditNode(Game game, IContentManager manager, int capacity) : base(game, capacity)
        {
            TtfGlyphMapComponent = new TtfGlyphMapComponent(manager);
        }
        protected override void OnInitialize()
        {
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // A null map leaves whatever glyph map the renderer already had.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextLineRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
        }
        protected override async Task OnInitializeAsync()
        {
            // Unlike the synchronous path, the component and glyph map are set up before base
            // initialization.
            await TtfGlyphMapComponent.InitializeAsync();
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextLineRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
            await base.OnInitializeAsync();
        }
        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Runs after base deinitialization and clears the renderer's map before the component
            // that supplied it is deinitialized.
            TextLineRenderer.GlyphMap = null;
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
