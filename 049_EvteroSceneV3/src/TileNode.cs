/*
 * Sprite-based scene node that draws with a TileRenderer. The constructor hands a new TileRenderer
 * to the sprite base, and initialization loads a SpriteFrameSheet by name into the sprite
 * renderer. The property map adds the sprite name and the tile renderer's Offset to the inherited
 * sprite entries.
 */
using System;
using System.Threading.Tasks;
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V3
{
    public class TileNode : SpriteRendererNode
    {
        public static readonly PropertyMap PropertyMap =
            RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;

        public string SpriteName;

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TileNode, string>(
                "SpriteName",
                (o, v) => o.SpriteName = v,
                o => o.SpriteName,
                default);

            // Offset goes through the TileRenderer cast, so it is read from and written to the
            // renderer, not the node.
            map.Register<TileNode, Vector2D>(
                "Offset",
                (o, v) => o.TileRenderer.Offset = v,
                o => o.TileRenderer.Offset,
                default);

            return SpriteRendererNode.RegisterProperties(map);
        }

        public TileNode(Game game, IContentManager manager) : base(game, new TileRenderer())
        {
            ContentManager = manager;
        }

        /// <summary>
        /// The cast holds while SpriteRenderer is the TileRenderer passed to the base constructor.
        /// Any other renderer type would make it throw InvalidCastException.
        /// </summary>
        public TileRenderer TileRenderer => (TileRenderer) SpriteRenderer;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            if (!String.IsNullOrEmpty(SpriteName))
            {
                var frameSheet = ContentManager.Load<SpriteFrameSheet>(SpriteName);

                SpriteRenderer.SpriteFrameSheet = frameSheet;
            }
        }

        protected override async Task OnInitializeAsync()
        {
            if (!String.IsNullOrEmpty(SpriteName))
            {
                var frameSheet = await ContentManager.LoadAsync<SpriteFrameSheet>(SpriteName);

                SpriteRenderer.SpriteFrameSheet = frameSheet;
            }

            await base.OnInitializeAsync();
        }
    }
}
