/*
 * Layout element node that passes a text block renderer node's TextBlockRenderer to a
 * TextBlockLayoutElement. It exposes PreferredSize and CollapseEmptyText by name, followed by the
 * base element properties.
 */
using Evtero.Components;
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class TextBlockLayoutElementNode : LayoutElementContentNode<TextBlockRendererNode, TextBlockLayoutElement>
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register(
                "PreferredSize",
                (TextBlockLayoutElementNode o, Size v) => o.LayoutElement.PrefferedSize = v,
                (TextBlockLayoutElementNode o) => o.LayoutElement.PrefferedSize);
            // The flag is passed straight to the element, which decides how empty text is sized.
            map.Register(
                "CollapseEmptyText",
                (TextBlockLayoutElementNode o, bool v) => o.LayoutElement.CollapseEmptyText = v,
                (TextBlockLayoutElementNode o) => o.LayoutElement.CollapseEmptyText);
            return LayoutElementNode<TextBlockLayoutElement>.RegisterProperties(map);
        }

        public TextBlockLayoutElementNode(Game game, int capacity = 0)
            : base(game, new TextBlockLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(TextBlockRendererNode content)
        {
            // Null content sets the element's renderer to null rather than throwing.
            this.LayoutElement.TextBlockRenderer = content?.TextBlockRenderer;
        }
    }
}
