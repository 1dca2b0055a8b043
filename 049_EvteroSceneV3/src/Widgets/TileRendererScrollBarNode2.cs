/*
 * Scroll bar variant whose background is drawn by a TileRenderer it creates itself. The tile
 * offset is exposed as the BackgroundOffset property, which defaults to new Vector2D().
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class TileRendererScrollBarNode2 : AbstractScrollBarNode2
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public TileRendererScrollBarNode2(Game game, AbstractScrollBarNode scrollBar, IContentManager contentManager) :
            base(game, contentManager, scrollBar, new TileRenderer())
        {
        }
        /// <summary>
        /// The cast holds while BackgroundSpriteRenderer is the TileRenderer passed to base; any
        /// other renderer there makes it throw InvalidCastException.
        /// </summary>
        public TileRenderer TileRenderer => (TileRenderer)BackgroundSpriteRenderer;
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TileRendererScrollBarNode2, Vector2D>(
                "BackgroundOffset",
                (o, v) => o.TileRenderer.Offset = v,
                o => o.TileRenderer.Offset,
                new Vector2D()
            );
            return AbstractScrollBarNode2.RegisterProperties(map);
        }
    }
}
