/*
 * Layout element node that sizes a rasterizer node. Setting its content hands that node's
 * RasterizerModel to a RasterizerLayoutElement. A PreferredSize property is registered ahead of
 * the base element properties.
 */
using Evtero.Components;
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class RasterizerLayoutElementNode : LayoutElementContentNode<RasterizerNode, RasterizerLayoutElement>
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The PreferredSize name maps onto the element's PrefferedSize field.
            map.Register(
                "PreferredSize",
                (RasterizerLayoutElementNode o, Size v) => o.LayoutElement.PrefferedSize = v,
                (RasterizerLayoutElementNode o) => o.LayoutElement.PrefferedSize);
            return LayoutElementNode<RasterizerLayoutElement>.RegisterProperties(map);
        }

        public RasterizerLayoutElementNode(Game game, int capacity = 0)
            : base(game, new RasterizerLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(RasterizerNode content)
        {
            // Null content clears the element's model instead of throwing.
            this.LayoutElement.RasterizerModel = content?.RasterizerModel;
        }
    }
}
