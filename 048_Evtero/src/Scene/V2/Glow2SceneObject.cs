/*
 * Works like a blur scene object, but sets the blur renderer's function to Glow, so the output is
 * a glow. GlowWidth and GlowHeight are stored in the renderer's BlurWidth and BlurHeight.
 * GlowColor, with White as its default, and AlphaMultiplier are also forwarded to the renderer.
 * The renderer is exposed as an ITextureSource so other objects can draw the glow texture. Update
 * adds it to the game's render-target pass, and leaving the update/render loop removes it.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class Glow2SceneObject : SceneObject
	{	///////////////////////////////////////////////////////////////////////
		// RegistrableComponent
		//

		public static readonly PropertyMap PropertyMap =
			RegisterProperties(new PropertyMap());

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		/// <summary>
		/// Each key is forwarded to the single Renderer field, and the map then continues into
		/// SceneObject's own registrations.
		/// </summary>
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<Glow2SceneObject, Size>("TargetSize",
				(o, v) => o.Renderer.Size = v,
				o => o.Renderer.Size);

			map.Register<Glow2SceneObject, bool>("Premultiplied",
				(o, v) => o.Renderer.Premultiplied = v,
				o => o.Renderer.Premultiplied,
				true);

			// Only the key names differ from the blur version. The values end up in the same blur
			// extents.
			map.Register<Glow2SceneObject, float>("GlowWidth",
				(o, v) => o.Renderer.BlurWidth = v,
				o => o.Renderer.BlurWidth);

			map.Register<Glow2SceneObject, float>("GlowHeight",
				(o, v) => o.Renderer.BlurHeight = v,
				o => o.Renderer.BlurHeight);

			map.Register<Glow2SceneObject, Color>("GlowColor",
				(o, v) => o.Renderer.Color = v,
				o => o.Renderer.Color,
				Color.White);

			map.Register<Glow2SceneObject, float>("AlphaMultiplier",
				(o, v) => o.Renderer.AlphaMultiplier = v,
				o => o.Renderer.AlphaMultiplier);

			// The int is cast to RenderTargetRendererMode without a range check, so undefined
			// values are passed on as they are.
			map.Register<Glow2SceneObject, int>("Mode",
				(o, v) => o.Renderer.Mode = (RenderTargetRendererMode) v,
				o => (int) o.Renderer.Mode);

			return SceneObject.RegisterProperties(map);
		}

		public static readonly ComponentMap ComponentMap =
			RegisterComponents(new ComponentMap());

		public override ComponentMap GetComponentMap()
		{
			return ComponentMap;
		}

		protected static ComponentMap RegisterComponents(ComponentMap map)
		{
			// Resolving ITextureSource on this object returns the glow renderer.
			map.Register<Glow2SceneObject, ITextureSource>(o => o.Renderer);

			return SceneObject.RegisterComponents(map);
		}

		///////////////////////////////////////////////////////////////////////
		// ISceneObject
		//

		public readonly BlurTextureRenderer Renderer;

		public Glow2SceneObject(Game game)
			: base(game)
		{
			Renderer = new BlurTextureRenderer(RenderSupport);
			// Set in the constructor, so the renderer has the Glow function before it is first
			// added to a pass.
			Renderer.Function = TextureFunction.Glow;
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);

			if(!inLoop)
			{
				// Removed only when the object leaves the loop. Update adds it back each time it
				// runs.
				Game.RenderTargetPass.Remove(Renderer);
			}
		}

		public override void Update(
			GameTime time,
			TransformModel transform,
			ColorCorrectionModel colorCorrectionModel,
			AbstractModel[] customModels)
		{
			// The renderer is added to the render-target pass before base.Update, on every call.
			Game.RenderTargetPass.Add(Renderer);
			base.Update(time, transform, colorCorrectionModel, customModels);
		}
	}
}
