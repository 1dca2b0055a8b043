/*
 * Layout element node that ties a WidgetNode to a SetTouchAreaLayoutElement, so layout sets the
 * widget's touchable area size. It adds a PreferredSize property ahead of the base element
 * properties.
 */
using Evtero.Components;
using Evtero.Layouts;
using Evtero.Scene.V3.Widgets;

namespace Evtero.Scene.V3.Layout
{
    public class SetTouchAreaLayoutElementNode : LayoutElementContentNode<WidgetNode, SetTouchAreaLayoutElement>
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
                (SetTouchAreaLayoutElementNode o, Size v) => o.LayoutElement.PrefferedSize = v,
                (SetTouchAreaLayoutElementNode o) => o.LayoutElement.PrefferedSize);
            return LayoutElementNode<SetTouchAreaLayoutElement>.RegisterProperties(map);
        }

        public SetTouchAreaLayoutElementNode(Game game, int capacity = 0)
            : base(game, new SetTouchAreaLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(WidgetNode content)
        {
            // The widget node is stored directly; when it is null, the element leaves touch areas
            // unchanged on layout changes.
            this.LayoutElement.Node = content;
        }
    }
}
