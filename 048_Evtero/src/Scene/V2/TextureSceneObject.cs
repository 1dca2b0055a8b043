/*
 * Texture scene object that loads its texture by name. OnInitialize loads TextureName through the
 * content manager into the inherited TextureRenderer, and OnDeinitialize clears it again. The
 * renderer therefore holds the texture only while the object is initialised.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class TextureSceneObject : TextureRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string TextureName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TextureSceneObject, string>("TextureName",
                (o, v) => o.TextureName = v,
                o => o.TextureName);

            return TextureRendererSceneObject.RegisterProperties(map);
        }

        public TextureSceneObject(Game game, IContentManager manager)
            : base(game)
        {
            this.ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name leaves the renderer's texture unchanged.
            if(!string.IsNullOrEmpty(this.TextureName))
                this.TextureRenderer.Texture = this.ContentManager.Load<Texture2D>(this.TextureName);
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();
            // The texture is cleared after the base deinitialisation has run. It is not disposed
            // here.
            this.TextureRenderer.Texture = null;
        }
    }
}
