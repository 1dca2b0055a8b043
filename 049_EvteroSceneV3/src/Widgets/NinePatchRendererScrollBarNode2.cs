/*
 * Wraps an existing scroll bar node in a second-generation scroll bar with a new NinePatchRenderer
 * as its background, and exposes that renderer again through a typed cast.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;

namespace Evtero.Scene.V3.Widgets
{
    public class NinePatchRendererScrollBarNode2 : AbstractScrollBarNode2
    {
        public NinePatchRendererScrollBarNode2(Game game, AbstractScrollBarNode scrollBar,
            IContentManager contentManager) : base(game,
            contentManager, scrollBar, new NinePatchRenderer())
        {
        }

        public NinePatchRenderer NinePatchRenderer => (NinePatchRenderer) BackgroundSpriteRenderer;
    }
}
