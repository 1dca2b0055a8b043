/*
 * Mask object whose mask texture is content loaded by TextureName when the object initializes, and
 * released to null when it deinitializes.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;

namespace Evtero.Scene.V2
{
    public class MaskTextureSceneObject : MaskModelSceneObject
    {
        #region Static component stuff
        public new static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected new static PropertyMap RegisterProperties(PropertyMap map)
        {
            // Only the name is stored. The texture changes on the next OnInitialize, not when this
            // property is set.
            map.Register<MaskTextureSceneObject, string>("TextureName", (o, v) => o.TextureName = v, (o) => o.TextureName);
            return MaskModelSceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        public readonly IContentManager ContentManager;
        public string TextureName;

        public MaskTextureSceneObject(Game game, IContentManager manager) : base(game)
        {
            ContentManager = manager;
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // An empty or null name leaves MaskTexture unchanged.
            if (!string.IsNullOrEmpty(TextureName))
                MaskModel.MaskTexture = ContentManager.Load<Texture2D>(TextureName);
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            // Cleared whether or not a texture was loaded.
            MaskModel.MaskTexture = null;
        }
    }
}
