/*
 * Sprite scene object that loads its frame sheet by name. OnInitialize passes SpriteName to the
 * content manager and gives the loaded sheet to the SpriteRenderer created in the constructor. The
 * stretch properties reach that renderer through NormalSpriteRenderer, which casts the base
 * renderer field.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Renderers;
using Evtero.Sprite;

namespace Evtero.Scene.V2
{
    public class SpriteSceneObject : SpriteRendererSceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly IContentManager ContentManager;
        public string SpriteName;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        /// <summary>
        /// Registers SpriteName and the stretch settings first, then chains to
        /// SpriteRendererSceneObject's registration, so frame and alignment are also available on
        /// this map.
        /// </summary>
        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<SpriteSceneObject, string>("SpriteName",
                (o, v) => o.SpriteName = v,
                o => o.SpriteName);

            map.Register<SpriteSceneObject, StretchMode>("DimensionSource",
                (o, v) => o.NormalSpriteRenderer.StretchMode = v,
                o => o.NormalSpriteRenderer.StretchMode);
            map.Register<SpriteSceneObject, StretchDirection>("DimensionSourceScale",
                (o, v) => o.NormalSpriteRenderer.StretchDirection = v,
                o => o.NormalSpriteRenderer.StretchDirection);

            // These are int forms of the two stretch properties. The casts accept any int without
            // checking it.
            map.Register<SpriteSceneObject, int>("DimensionSource2",
                (o, v) => o.NormalSpriteRenderer.StretchMode = (StretchMode) v,
                o => (int) o.NormalSpriteRenderer.StretchMode);
            map.Register<SpriteSceneObject, int>("DimensionSourceScale2",
                (o, v) => o.NormalSpriteRenderer.StretchDirection = (StretchDirection) v,
                o => (int) o.NormalSpriteRenderer.StretchDirection);

            return SpriteRendererSceneObject.RegisterProperties(map);
        }

        public SpriteSceneObject(Game game, IContentManager manager)
            : base(game, new SpriteRenderer())
        {
            this.ContentManager = manager;
        }

        public SpriteRenderer NormalSpriteRenderer => (SpriteRenderer) this.SpriteRenderer;

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // A null or empty name leaves the renderer's sheet as it is. The sheet is loaded only
            // here, so setting SpriteName after initialisation has no effect until the object is
            // initialised again.
            if(!string.IsNullOrEmpty(this.SpriteName))
                this.SpriteRenderer.SpriteFrameSheet = this.ContentManager.Load<SpriteFrameSheet>(this.SpriteName);
        }
    }
}
