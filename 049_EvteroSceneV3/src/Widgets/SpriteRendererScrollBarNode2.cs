/*
 * Wraps an existing scroll bar node with a new SpriteRenderer as its background, and lets the
 * background's stretch settings be set by name.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;

namespace Evtero.Scene.V3.Widgets
{
    public class SpriteRendererScrollBarNode2 : AbstractScrollBarNode2
    {
        public SpriteRendererScrollBarNode2(Game game, AbstractScrollBarNode scrollBar, 
            IContentManager contentManager) : base(game,
            contentManager, scrollBar, new SpriteRenderer())
        {
        }

        public SpriteRenderer SpriteRenderer => (SpriteRenderer) BackgroundSpriteRenderer;
        
        /// <summary>
        /// Built once per type in the static constructor and returned by GetPropertyMap, so all
        /// instances share it.
        /// </summary>
        public static readonly PropertyMap PropertyMap;

        static SpriteRendererScrollBarNode2()
        {
            PropertyMap = RegisterProperties(new PropertyMap());
        }

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            // The enums are stored as ints: the setter casts the int to StretchMode or
            // StretchDirection, and the getter casts back. The defaults are none and both, and the
            // base properties are added after these two.
            map.Register<SpriteRendererScrollBarNode2, int>("BackgroundStretchMode",
                (o, v) => o.SpriteRenderer.StretchMode = (StretchMode) v,
                o => (int)o.SpriteRenderer.StretchMode,
                (int)StretchMode.none);

            map.Register<SpriteRendererScrollBarNode2, int>("BackgroundStretchDirection",
                (o, v) => o.SpriteRenderer.StretchDirection = (StretchDirection) v,
                o => (int)o.SpriteRenderer.StretchDirection,
                (int)StretchDirection.both);

            return AbstractScrollBarNode2.RegisterProperties(map);
        }
    }
}
