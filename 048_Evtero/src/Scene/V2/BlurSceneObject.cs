/*
 * Renders content into a render target, blurs the result and draws the blurred texture as a quad.
 * It has three renderers: the inherited Renderer, BlurRenderer for the blur, and TextureRenderer
 * for the final quad. Named properties are forwarded to whichever of these owns the value. Width
 * and Height are forwarded to the object itself. Update adds BlurRenderer to the render-target
 * pass after the base update. Draw then takes BlurRenderer's target texture and puts it on screen
 * inside a saved and restored set of render states. Touch events are mapped back through this
 * object's transform before they reach the children.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Events;

namespace Evtero.Scene.V2
{
	public class BlurSceneObject : RenderTargetSceneObject
	{
		///////////////////////////////////////////////////////////////////////
		// RegistrableComponent
		//

		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// The entries are added to the given map, which is then passed on to
		/// SceneObject.RegisterProperties.
		/// </summary>
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<BlurSceneObject, Rectangle>("CoordinateSystem",
				(o, v) => o.Renderer.CoordinateSystem = v,
				o => o.Renderer.CoordinateSystem);

			map.Register<BlurSceneObject, int>("Width",
				(o, v) => o.Width = v,
				o => o.Width);

			map.Register<BlurSceneObject, int>("Height",
				(o, v) => o.Height = v,
				o => o.Height);

			map.Register<BlurSceneObject, bool>("Premultiplied",
				(o, v) => o.Renderer.Premultiplied = v,
				o => o.Renderer.Premultiplied,
				true);

			// Together with DimensionSource2 this key writes the same StretchMode, one as the enum
			// and one as an int. Whichever is set last wins, and each key reads back the current
			// value.
			map.Register<BlurSceneObject, StretchMode>("DimensionSource",
				(o, v) => o.TextureRenderer.StretchMode = v,
				o => o.TextureRenderer.StretchMode,
				default(StretchMode));

			map.Register<BlurSceneObject, StretchDirection>("DimensionSourceScale",
				(o, v) => o.TextureRenderer.StretchDirection = v,
				o => o.TextureRenderer.StretchDirection,
				default(StretchDirection));

			map.Register<BlurSceneObject, int>("DimensionSource2",
				(o, v) => o.TextureRenderer.StretchMode = (StretchMode)v,
				o => (int) o.TextureRenderer.StretchMode,
				0);

			map.Register<BlurSceneObject, int>("DimensionSourceScale2",
				(o, v) => o.TextureRenderer.StretchDirection = (StretchDirection)v,
				o => (int) o.TextureRenderer.StretchDirection,
				0);

			map.Register<BlurSceneObject, float>("BlurWidth",
				(o, v) => o.BlurRenderer.BlurWidth = v,
				o => o.BlurRenderer.BlurWidth);

			map.Register<BlurSceneObject, float>("BlurHeight",
				(o, v) => o.BlurRenderer.BlurHeight = v,
				o => o.BlurRenderer.BlurHeight);

			// Goes through the Mode property below rather than through Renderer, so both renderers
			// receive the value.
			map.Register<BlurSceneObject, int>("Mode",
				(o, v) => o.Mode = (RenderTargetRendererMode) v,
				o => (int)o.Mode);

			map.Register<BlurSceneObject, int>("ClearMode",
				(o, v) => o.Renderer.ClearMode = (ClearMode)v,
				o => (int)o.Renderer.ClearMode);

			return SceneObject.RegisterProperties(map);
		}

		///////////////////////////////////////////////////////////////////////
		// ISceneObject
		//

		public readonly BlurTextureRenderer BlurRenderer;
		public readonly TextureRenderer TextureRenderer;

		public BlurSceneObject(Game game)
			: base(game)
		{
			// RenderSupport is used here as the constructor argument, so it has to be set by the
			// base constructor before this line runs.
			BlurRenderer = new BlurTextureRenderer(RenderSupport);
			TextureRenderer = new TextureRenderer();
		}

		/// <summary>
		/// Hides the inherited Mode. The getter reads only Renderer, and the setter copies the
		/// value into both renderers so they stay in step.
		/// </summary>
		public new RenderTargetRendererMode Mode
		{
			get
			{
				return Renderer.Mode;
			}
			set
			{
				Renderer.Mode = value;
				BlurRenderer.Mode = value;
			}
		}

		protected override void ProceedToChildren(Event e)
		{
			// The event is mapped through the inverse of this object's transform, so the children
			// receive it in their own coordinates.
			e = TouchEventTransformer.DefaultTouchTransformer.InvertTransform(e, TransformModel);
			base.ProceedToChildren(e);
		}

		protected override void OnInvalidate()
		{
			base.OnInvalidate();
			// A base invalidation also marks the blur output dirty.
			BlurRenderer.Dirty = true;
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);

			// When the object leaves the loop, both renderers are removed from the pass. Update
			// only adds BlurRenderer again.
			if(!inLoop)
			{
				Game.RenderTargetPass.Remove(Renderer);
				Game.RenderTargetPass.Remove(BlurRenderer);
			}
		}

		public override void Update(GameTime time, TransformModel transform, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			base.Update(time, transform, colorModel, customModels);
			// BlurRenderer is added after base.Update, so the base update runs first on each
			// frame.
			Game.RenderTargetPass.Add(BlurRenderer);
		}

		public override void Draw(RenderContext renderContext)
		{
			// saveState
			renderContext.BatchStateManager.PushStates(
				RenderStates.BlendState,
				RenderStates.SamplerState,
				RenderStates.RasterizerContext,
				RenderStates.DepthStencilState,
				RenderStates.ProjectionState,
				RenderStates.Effect);

			// The texture is read again on every draw, so a blur target that has been replaced is
			// picked up here.
			TextureRenderer.Texture = BlurRenderer.TargetTexture;
			TextureRenderer.Size = Size;

			TextureRenderer.Draw(
				TransformModel.WorldTransform.Position,
				TransformModel.WorldTransform.Origin,
				TransformModel.WorldTransform.Transform,
				TransformModel.WorldColor,
				renderContext.QuadBatch);

			// Restores the six states pushed at the start of Draw. The push and the pop must stay
			// paired.
			renderContext.BatchStateManager.PopStates();
		}
	}
}
