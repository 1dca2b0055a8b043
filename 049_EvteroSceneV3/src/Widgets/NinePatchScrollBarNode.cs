/*
 * Scroll bar node that gives its base a new NinePatchRenderer as its sprite renderer, and exposes
 * it typed through SpriteRenderer so callers can set up the nine-patch directly.
 */
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class NinePatchScrollBarNode : SpriteContentScrollBarNode
    {
        public NinePatchScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction,
            IContentManager manager)
            : base(game, strategy, direction, new NinePatchRenderer(), manager)
        {
        }

        public NinePatchRenderer SpriteRenderer => (NinePatchRenderer) AbstractSpriteRenderer;
    }
}
