/*
 * Exposes a TrueType text object as a text-line renderer whose glyph map comes from an owned
 * TtfGlyphMapComponent. Named properties cover the font, the size, the stroke and per-sub-layer
 * settings, and each one routes straight into the component or its Context, so setting them from
 * data edits the component rather than fields on this object. These properties are registered once
 * in a static map. Initialization brings the component up after the base and hands its glyph map
 * to the renderer, and deinitialization detaches the map before tearing the component down.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Events;
using Evtero.Input;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Scene.Components;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
    public class TtfTextSceneObject : TextRendererSceneObject
    {
        /// <summary>
        /// Built by the static initializer through this class's RegisterProperties, which adds its
        /// own entries and then the TextRendererSceneObject ones, so this map holds the whole chain
        /// for this type.
        /// </summary>
        public static new readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public static new readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

        /// <summary>
        /// Assigned once in the constructor; every registered getter and setter below dereferences
        /// it.
        /// </summary>
        public readonly TtfGlyphMapComponent TtfGlyphMapComponent;

        /// <summary>
        /// Returns the per-class static map, so a lookup through any instance of this type sees
        /// these properties rather than only the base ones.
        /// </summary>
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        public override ComponentMap GetComponentMap()
        {
            return ComponentMap;
        }

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TtfTextSceneObject, string>("FontName",
                (o, v) => o.TtfGlyphMapComponent.FontName = v,
                o => o.TtfGlyphMapComponent.FontName, null);
            map.Register<TtfTextSceneObject, int>("FontSize",
                (o, v) => o.TtfGlyphMapComponent.Context.Size = v,
                o => o.TtfGlyphMapComponent.Context.Size);
            map.Register<TtfTextSceneObject, int>("SubLayersCount",
                (o, v) => o.TtfGlyphMapComponent.Context.SubLayersCount = v,
                o => o.TtfGlyphMapComponent.Context.SubLayersCount);
            // Enum values travel through the map as int and are cast back on set, so TtfMode and
            // StrokeType are stored and read as plain integers.
            map.Register<TtfTextSceneObject, int>("TtfMode",
                (o, v) => o.TtfGlyphMapComponent.Context.Mode = (Glyph.TtfMode) v,
                o => (int) o.TtfGlyphMapComponent.Context.Mode);
            map.Register<TtfTextSceneObject, int>("StrokeType",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeType = (TtfFont.StrokeType) v,
                o => (int) o.TtfGlyphMapComponent.Context.StrokeType);
            map.Register<TtfTextSceneObject, float>("StrokeRadius",
                (o, v) => o.TtfGlyphMapComponent.Context.StrokeRadius = v,
                o => o.TtfGlyphMapComponent.Context.StrokeRadius);
            
            // Sub-layer settings are exposed only for indices 0 and 1; each name is a fixed
            // wrapper over the Context's indexed getters and setters.
            map.Register<TtfTextSceneObject, int>("TtfModeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(0, (Glyph.TtfMode) v),
                o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(0));
            map.Register<TtfTextSceneObject, int>("StrokeTypeLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(0, (TtfFont.StrokeType) v),
                o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(0));
            map.Register<TtfTextSceneObject, float>("StrokeRadiusLayer0",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(0, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(0));
            
            map.Register<TtfTextSceneObject, int>("TtfModeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerMode(1, (Glyph.TtfMode) v),
                o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerMode(1));
            map.Register<TtfTextSceneObject, int>("StrokeTypeLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeType(1, (TtfFont.StrokeType) v),
                o => (int) o.TtfGlyphMapComponent.Context.GetSubLayerStrokeType(1));
            map.Register<TtfTextSceneObject, float>("StrokeRadiusLayer1",
                (o, v) => o.TtfGlyphMapComponent.Context.SetSubLayerStrokeRadius(1, v),
                o => o.TtfGlyphMapComponent.Context.GetSubLayerStrokeRadius(1));
            
            return TextRendererSceneObject.RegisterProperties(map);
        }

        protected new static ComponentMap RegisterComponents(ComponentMap map)
        {
            // Registers access to the glyph map component, then chains directly to SceneObject's
            // component registrations.
            map.Register<TtfTextSceneObject, TtfGlyphMapComponent>(node => node.TtfGlyphMapComponent);
            return SceneObject.RegisterComponents(map);
        }

        public TtfTextSceneObject(Game game, IContentManager contentManager)
            : base(game, new TextLineRenderer())
        {
            TtfGlyphMapComponent = new TtfGlyphMapComponent(contentManager);
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();
            TtfGlyphMapComponent.Initialize();
            // Without a loaded glyph map the renderer's GlyphMap is left as it was rather than set
            // to null.
            if (TtfGlyphMapComponent.TtfGlyphMap != null)
            {
                TextRenderer.GlyphMap = TtfGlyphMapComponent.TtfGlyphMap;
            }
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // Cleared before the component is deinitialized, so the renderer stops referring to a
            // glyph map that is being torn down.
            TextRenderer.GlyphMap = (null);
            TtfGlyphMapComponent.Deinitialize();
        }
    }
}
