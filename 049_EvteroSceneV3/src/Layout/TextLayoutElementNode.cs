/*
 * Layout element node that binds a text renderer node's TextLineRenderer to a TextLayoutElement.
 * It exposes CollapseEmptyText by name on top of the base element properties, with no
 * PreferredSize entry.
 */
using Evtero.Components;
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class TextLayoutElementNode : LayoutElementContentNode<TextRendererNode, TextLayoutElement>
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register(
                "CollapseEmptyText",
                (TextLayoutElementNode o, bool v) => o.LayoutElement.CollapseEmptyText = v,
                (TextLayoutElementNode o) => o.LayoutElement.CollapseEmptyText);
            return LayoutElementNode<TextLayoutElement>.RegisterProperties(map);
        }

        public TextLayoutElementNode(Game game, int capacity = 0)
            : base(game, new TextLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(TextRendererNode content)
        {
            // The renderer comes from the node's TextLineRenderer member; null content leaves the
            // element with no renderer.
            this.LayoutElement.TextRenderer = content?.TextLineRenderer;
        }
    }
}
