/*
 * Layout element node that attaches any AbstractNode as content to a SetBoundsLayoutElement, so
 * the laid-out size is written to that node's bounds. It registers PreferredSize before the base
 * element properties.
 */
using Evtero.Components;
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class SetBoundsLayoutElementNode : LayoutElementContentNode<AbstractNode, SetBoundsLayoutElement>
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
                (SetBoundsLayoutElementNode o, Size v) => o.LayoutElement.PrefferedSize = v,
                (SetBoundsLayoutElementNode o) => o.LayoutElement.PrefferedSize);
            return LayoutElementNode<SetBoundsLayoutElement>.RegisterProperties(map);
        }

        public SetBoundsLayoutElementNode(Game game, int capacity = 0)
            : base(game, new SetBoundsLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(AbstractNode content)
        {
            // The node itself is stored, null included; with null, layout changes skip the bounds
            // write.
            this.LayoutElement.Node = content;
        }
    }
}
