/*
 * Sprite scene object that is drawn by a TileRenderer instead of the plain SpriteRenderer. On
 * initialisation it loads its frame sheet from SpriteName through the content manager. It also
 * adds an Offset property that goes to the tile renderer.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V2
{
    public class TileSceneObject : SpriteRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string SpriteName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TileSceneObject, string>("SpriteName",
                (o, v) => o.SpriteName = v,
                o => o.SpriteName);

            // Routed through TileRenderer, which casts the base renderer. The cast holds because
            // the constructor passes a TileRenderer.
            map.Register<TileSceneObject, Vector2D>("Offset",
                (o, v) => o.TileRenderer.Offset = v,
                o => o.TileRenderer.Offset);

            return SpriteRendererSceneObject.RegisterProperties(map);
        }

        public TileSceneObject(Game game, IContentManager manager)
            : base(game, new TileRenderer())
        {
            this.ContentManager = manager;
        }

        public TileRenderer TileRenderer => (TileRenderer) this.SpriteRenderer;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name loads nothing, so the tile renderer keeps its current sheet.
            if(!string.IsNullOrEmpty(this.SpriteName))
                this.SpriteRenderer.SpriteFrameSheet = this.ContentManager.Load<SpriteFrameSheet>(this.SpriteName);
        }
    }
}
