/*
 * Wraps a text line renderer as a scene object and exposes its Clip flag through one static
 * property map that also carries the base class's properties.
 */
using Evtero.Components;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class TextRendererSceneObject : AbstractTextRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        /// <summary>
        /// Hides the base registration: Clip (default false) is added first, then the base class
        /// adds its own entries to the same map.
        /// </summary>
        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TextRendererSceneObject, bool>("Clip",
                (o, v) => o.TextLineRenderer.Clip = v, 
                o => o.TextLineRenderer.Clip, false);

            return AbstractTextRendererSceneObject.RegisterProperties(map);
        }

        public TextRendererSceneObject(Game game, ITextLineRenderer renderer) : base(game, renderer) { }

        public ITextLineRenderer TextLineRenderer
        {
            // Casts the base renderer so members specific to line rendering, such as Clip, can be
            // reached.
            get { return (ITextLineRenderer)TextRenderer; }
        }
    }
}
