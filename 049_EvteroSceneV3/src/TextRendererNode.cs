/*
 * Wraps a single-line text renderer as a scene node, adding a Clip setting to the shared
 * text-renderer properties in a static map that every instance uses.
 */
using Evtero.Components;
using Evtero.Renderers;

namespace Evtero.Scene.V3
{
    public class TextRendererNode : AbstractTextRendererNode
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Clip is registered before the base entries are appended to the same map.
            map.Register<TextRendererNode, bool>("Clip", (o, v) => o.TextLineRenderer.Clip = v,
                o => o.TextLineRenderer.Clip);
            return AbstractTextRendererNode.RegisterProperties(map);
        }

        public TextRendererNode(Game game, ITextLineRenderer renderer) : base(game, renderer)
        {
        }

        public ITextLineRenderer TextLineRenderer
        {
            get { return (ITextLineRenderer) TextRenderer; }
        }
    }
}
