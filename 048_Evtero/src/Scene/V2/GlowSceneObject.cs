/*
 * Draws a glow behind content that the base class renders into its own render target. The target
 * texture is copied into an intermediate render target, and BlurRenderer blurs that copy, tinting
 * it with GlowColor. Draw then draws the blurred texture and the sharp original on top, both with
 * the same world transform. GPU resources are created and released on the loading thread. Update
 * queues both offscreen renderers into Game.RenderTargetPass on every frame, and leaving the
 * update/render loop removes them.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Events;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Glyph;
using Evtero.Threading;
using Evtero.Scene.V2;
using Evtero.Content;

namespace Evtero.Scene.V2
{
    public class GlowSceneObject : RenderTargetSceneObject
    {
        #region Static component stuff
        /// <summary>
        /// Built once when the type initializes; every instance shares this map through
        /// GetPropertyMap.
        /// </summary>
        public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

        protected static new PropertyMap RegisterProperties(PropertyMap map)
        {
            // Each registration names a property, then gives a setter and a getter that go through
            // to one of the owned renderers, then an optional default value.
            map.Register<GlowSceneObject, Rectangle>("CoordinateSystem", (o, v) => o.Renderer.CoordinateSystem = v, (o) => o.Renderer.CoordinateSystem, new Rectangle());
            map.Register<GlowSceneObject, bool>("Premultiplied", (o, v) => o.Renderer.Premultiplied = v, (o) => o.Renderer.Premultiplied, true);
            map.Register<GlowSceneObject, StretchMode>("DimensionSource", (o, v) => o.TextureRenderer.StretchMode = v, (o) => o.TextureRenderer.StretchMode, default(StretchMode)); 
            map.Register<GlowSceneObject, StretchDirection>("DimensionSourceScale", (o, v) => o.TextureRenderer.StretchDirection = v, (o) => o.TextureRenderer.StretchDirection, default(StretchDirection));
            // Writes the same StretchMode as DimensionSource, taking an int and casting it, so
            // whichever of the two is written last wins.
            map.Register<GlowSceneObject, int>("DimensionSource2", (o, v) => o.TextureRenderer.StretchMode = (StretchMode) v, (o) => (int)o.TextureRenderer.StretchMode, 0);
            // Integer form of DimensionSourceScale; both names write the same StretchDirection.
            map.Register<GlowSceneObject, int>("DimensionSourceScale2", (o, v) => o.TextureRenderer.StretchDirection = (StretchDirection) v, (o) => (int)o.TextureRenderer.StretchDirection, 0);
            map.Register<GlowSceneObject, Color>("GlowColor", (o, v) => o.BlurRenderer.Color = v, (o) => o.BlurRenderer.Color, Color.White);
            map.Register<GlowSceneObject, float>("BlurWidth", (o, v) => o.BlurRenderer.BlurWidth = v, (o) => o.BlurRenderer.BlurWidth, 0);
            map.Register<GlowSceneObject, float>("BlurHeight", (o, v) => o.BlurRenderer.BlurHeight = v, (o) => o.BlurRenderer.BlurHeight, 0);
            map.Register<GlowSceneObject, float>("GlowStrength", (o, v) => o.BlurRenderer.AlphaMultiplier = v, (o) => o.BlurRenderer.AlphaMultiplier, 0);
            map.Register<GlowSceneObject, int>("Width", (o, v) => o.Width = v, (o) => o.Width, 0);
            map.Register<GlowSceneObject, int>("Height", (o, v) => o.Height = v, (o) => o.Height, 0);
            // The only registration here without a default. OnInitialize also copies this size to
            // the intermediate renderer.
            map.Register<GlowSceneObject, Size>("BlurTargetSize", (o, v) => o.BlurRenderer.Size = v, (o) => o.BlurRenderer.Size);
            // Goes through the Mode property below, so all three renderers receive the value.
            map.Register<GlowSceneObject, int>("Mode", (o, v) => o.Mode = (RenderTargetRendererMode) v, (o) => (int) o.Mode, 0);
            map.Register<GlowSceneObject, int>("ClearMode", (o, v) => o.Renderer.ClearMode = (ClearMode) v, (o) => (int) o.Renderer.ClearMode, 0);
            // Adds SceneObject's registrations after this class's own.
            return SceneObject.RegisterProperties(map);
        }

        public override PropertyMap GetPropertyMap()
        {
            return PropertyMap;
        }
        #endregion

        /// <summary>
        /// Intermediate stage: it reads the base Renderer's target texture, and its own target
        /// becomes BlurRenderer's input.
        /// </summary>
        private readonly RenderTargetTextureRenderer _renderTargetTextureRenderer;
        public readonly BlurTextureRenderer BlurRenderer;

        public readonly TextureRenderer TextureRenderer;

        public GlowSceneObject(Game game) : base(game)
        {
            _renderTargetTextureRenderer = new RenderTargetTextureRenderer(RenderSupport);
            BlurRenderer = new BlurTextureRenderer(RenderSupport);
            // The blurred image is combined by multiplication, which is how GlowColor tints the
            // glow.
            BlurRenderer.Function = TextureFunction.Multiply;
            TextureRenderer = new TextureRenderer();
        }

        /// <summary>
        /// Hides the base Mode so one assignment keeps the base renderer and both glow renderers in
        /// the same mode. A write through a base-typed reference bypasses this setter.
        /// </summary>
        public new RenderTargetRendererMode Mode
        {
            get { return Renderer.Mode; }
            set
            {
                Renderer.Mode = value;
                _renderTargetTextureRenderer.Mode = value;
                BlurRenderer.Mode = value;
            }
        }

        protected override void ProceedToChildren(Events.Event e)
        {
            // Events are mapped through the inverse of this object's transform before children
            // receive them.
            e = TouchEventTransformer.DefaultTouchTransformer.InvertTransform(e, TransformModel);
            base.ProceedToChildren(e);
        }

        protected override void OnInvalidate()
        {
            base.OnInvalidate();

            // Marks both offscreen stages dirty so the glow is produced again after any
            // invalidation.
            BlurRenderer.Dirty = true;
            _renderTargetTextureRenderer.Dirty = true;
        }

        public override void SetInUpdateRenderLoop(bool inLoop)
        {
            base.SetInUpdateRenderLoop(inLoop);

            // Update re-adds the renderers each frame, so removing them here stops the offscreen
            // passes while the object is outside the loop.
            if (!inLoop)
            {
                Game.RenderTargetPass.Remove(_renderTargetTextureRenderer);
                Game.RenderTargetPass.Remove(BlurRenderer);
            }
        }

        protected override void OnInitialize()
        {
            base.OnInitialize();

            // Premultiplied and size are copied before Initialize so the stages are created with
            // matching settings. The intermediate target takes the blur target's size, not the
            // object's size.
            _renderTargetTextureRenderer.Premultiplied = Renderer.Premultiplied;
            _renderTargetTextureRenderer.Size = BlurRenderer.Size;

            BlurRenderer.Premultiplied = Renderer.Premultiplied;

            // Resource creation runs on the loading thread environment.
            Game.Platform.LoadingThreadEnvironment.Marshal(() =>
                                                               {
                                                                   _renderTargetTextureRenderer.Initialize();
                                                                   BlurRenderer.Initialize();
                                                               });

            // Links the chain: base target, then intermediate copy, then blur.
            _renderTargetTextureRenderer.Texture = Renderer.TargetTexture;
            BlurRenderer.Texture = _renderTargetTextureRenderer.TargetTexture;
        }

        protected override void OnDeinitialize()
        {
            base.OnDeinitialize();

            Game.Platform.LoadingThreadEnvironment.Marshal(() =>
                                                               {
                                                                   _renderTargetTextureRenderer.Deinitialize();
                                                                   BlurRenderer.Deinitialize();
                                                               });
        }

        public override void Update(GameTime time, TransformModel transform, ColorCorrectionModel colorModel, AbstractModel[] customModels)
        {
            base.Update(time, transform, colorModel, customModels);

            // Called on every Update, which keeps both stages queued for the render-target pass.
            Game.RenderTargetPass.Add(_renderTargetTextureRenderer);
            Game.RenderTargetPass.Add(BlurRenderer);
        }

        public override void Draw(RenderContext renderContext)
        {
            // Saves these states so that the quad draws below cannot change them for later
            // objects. PopStates restores them.
            renderContext.BatchStateManager.PushStates(
                RenderStates.BlendState,
                RenderStates.SamplerState,
                RenderStates.RasterizerContext,
                RenderStates.DepthStencilState,
                RenderStates.ProjectionState,
                RenderStates.Effect);

			// Set once here, so the glow and the original are drawn at the same size.
			TextureRenderer.Size = Size;
            TextureRenderer.Texture = BlurRenderer.TargetTexture;
            TextureRenderer.Draw(
                 TransformModel.WorldTransform.Position,
                 TransformModel.WorldTransform.Origin,
                 TransformModel.WorldTransform.Transform,
                 TransformModel.WorldColor,
                 renderContext.QuadBatch);

            // Drawn second, so the sharp original sits over its glow.
            TextureRenderer.Texture = Renderer.TargetTexture;
            TextureRenderer.Draw(
                 TransformModel.WorldTransform.Position,
                 TransformModel.WorldTransform.Origin,
                 TransformModel.WorldTransform.Transform,
                 TransformModel.WorldColor,
                 renderContext.QuadBatch);

            renderContext.BatchStateManager.PopStates();
        }
    }
}
