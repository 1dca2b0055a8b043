/*
 * Scroll bar node built on a new SpriteRenderer, which it exposes typed, with its stretch mode and
 * direction settable by name.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V3.Widgets
{
    public class SpriteScrollBarNode : SpriteContentScrollBarNode
    {
        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The keys come from nameof, giving StretchMode and StretchDirection. Values travel as
            // ints cast to and from the enums, with defaults none and both.
            map.Register<SpriteScrollBarNode, int>(nameof(SpriteRenderer.StretchMode),
                (o, v) => o.SpriteRenderer.StretchMode = (StretchMode) v,
                o => (int) o.SpriteRenderer.StretchMode,
                (int) StretchMode.none);

            map.Register<SpriteScrollBarNode, int>(nameof(SpriteRenderer.StretchDirection),
                (o, v) => o.SpriteRenderer.StretchDirection = (StretchDirection) v,
                o => (int) o.SpriteRenderer.StretchDirection,
                (int) StretchDirection.both);

            return SpriteContentScrollBarNode.RegisterProperties(map);
        }

        public static readonly PropertyMap PropertyMap;

        /// <summary>
        /// Runs once before the type is first used; the map gets this type's keys first and then
        /// those of SpriteContentScrollBarNode.
        /// </summary>
        static SpriteScrollBarNode()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        public SpriteScrollBarNode(Game game, AbstractBarStrategy strategy, Direction direction,
            IContentManager manager)
            : base(game, strategy, direction, new SpriteRenderer(), manager)
        {
        }

        public SpriteRenderer SpriteRenderer => (SpriteRenderer) AbstractSpriteRenderer;
    }
}
