/*
 * Layout element node that passes a sprite renderer node's SpriteRenderer to a
 * SpriteLayoutElement. It defines no properties of its own, and null content clears the renderer.
 */
using Evtero.Layouts;

namespace Evtero.Scene.V3.Layout
{
    public class SpriteLayoutElementNode : LayoutElementContentNode<SpriteRendererNode, SpriteLayoutElement>
    {
        public SpriteLayoutElementNode(Game game, int capacity = 0)
            : base(game, new SpriteLayoutElement(), capacity)
        {
        }

        protected override void SetContentInternal(SpriteRendererNode content)
        {
            this.LayoutElement.SpriteRenderer = content?.SpriteRenderer;
        }
    }
}
