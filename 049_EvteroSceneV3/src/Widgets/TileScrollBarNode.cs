/*
 * Content-loaded sprite scroll bar that always draws with a TileRenderer. It exposes the
 * renderer's Offset as the Offset property alongside the inherited SpriteName.
 */
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Utils;
using Evtero.Components;
using Evtero.Sprite;

namespace Evtero.Scene.V3.Widgets
{
    public class TileScrollBarNode : SpriteContentScrollBarNode
    {
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TileScrollBarNode, Vector2D>
                (
                    "Offset",
                    (o, v) => o.SpriteRenderer.Offset = v,
                    o => o.SpriteRenderer.Offset,
                    new Vector2D()
                );
            // Chaining to SpriteContentScrollBarNode keeps SpriteName and its base registrations
            // in this map.
            return SpriteContentScrollBarNode.RegisterProperties(map);
        }
        public TileScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction, IContentManager manager) : base(game, strategy, direction, new TileRenderer(), manager)
        {

        }
        /// <summary>
        /// Casts AbstractSpriteRenderer, so it throws InvalidCastException if that renderer is
        /// replaced by a non-tile one.
        /// </summary>
        public TileRenderer SpriteRenderer { get => (TileRenderer)AbstractSpriteRenderer; }
    }
}
