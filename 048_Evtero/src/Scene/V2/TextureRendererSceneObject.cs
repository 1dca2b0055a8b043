/*
 * Scene object that draws a texture through its own TextureRenderer. A static property map exposes
 * the renderer's stretch settings, source offset and source dimension, plus a flag kept on the
 * object itself. Every Update pushes the object's Size into the renderer, and also into the source
 * dimension when the flag is set. DrawSelf then hands the renderer the world transform, the world
 * color and the context's quad batch.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
    public class TextureRendererSceneObject : SceneObject
    {
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        public readonly TextureRenderer TextureRenderer;

        /// <summary>
        /// Set through the DimensionFromSize property. While it is true, Update overwrites
        /// SourceDimension on every frame, so a SourceDimension set directly is replaced at the
        /// next Update.
        /// </summary>
        private bool _dimensionFromSize;

        public override PropertyMap GetPropertyMap() => PropertyMap;

        protected static PropertyMap RegisterProperties(PropertyMap map)
        {
            map.Register<TextureRendererSceneObject, StretchMode>("DimensionSource",
                (o, v) => o.TextureRenderer.StretchMode = v,
                o => o.TextureRenderer.StretchMode);
            map.Register<TextureRendererSceneObject, StretchDirection>("DimensionSourceScale",
                (o, v) => o.TextureRenderer.StretchDirection = v,
                o => o.TextureRenderer.StretchDirection);

            // These are int forms of the stretch properties. The casts store any int without
            // checking that it is a defined value.
            map.Register<TextureRendererSceneObject, int>("DimensionSource2",
                (o, v) => o.TextureRenderer.StretchMode = (StretchMode) v,
                o => (int) o.TextureRenderer.StretchMode);
            map.Register<TextureRendererSceneObject, int>("DimensionSourceScale2",
                (o, v) => o.TextureRenderer.StretchDirection = (StretchDirection) v,
                o => (int) o.TextureRenderer.StretchDirection);

            map.Register<TextureRendererSceneObject, Vector2D>("Offset",
                (o, v) => o.TextureRenderer.SourceOffset = v,
                o => o.TextureRenderer.SourceOffset);
            map.Register<TextureRendererSceneObject, Size>("SourceDimension",
                (o, v) => o.TextureRenderer.SourceDimension = v,
                o => o.TextureRenderer.SourceDimension);

            map.Register<TextureRendererSceneObject, bool>("DimensionFromSize",
                (o, v) => o._dimensionFromSize = v,
                o => o._dimensionFromSize);

            return SceneObject.RegisterProperties(map);
        }

        public TextureRendererSceneObject(Game game)
            : base(game)
        {
            this.TextureRenderer = new TextureRenderer();
        }

        public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
        {
            base.Update(time, transformModel, colorModel, customModels);

            // Copied on every frame so the renderer's size follows the object's Size.
            this.TextureRenderer.Size = this.Size;

            // For example, a Size of 64 by 32 also becomes a SourceDimension of 64 by 32.
            if(this._dimensionFromSize)
                this.TextureRenderer.SourceDimension = this.Size;
        }

        protected override void DrawSelf(RenderContext renderContext)
        {
            this.TextureRenderer.Draw(this.TransformModel.WorldTransform.Position,
                this.TransformModel.WorldTransform.Origin,
                this.TransformModel.WorldTransform.Transform,
                this.TransformModel.WorldColor,
                renderContext.QuadBatch);
        }
    }
}
