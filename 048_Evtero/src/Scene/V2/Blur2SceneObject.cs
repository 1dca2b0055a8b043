/*
 * Wraps a blur texture renderer in a scene object so the blur can be set up by name and used as a
 * texture by other parts of the scene. The property map forwards each named value straight to the
 * renderer, and the component map exposes that same renderer as an ITextureSource. Update adds the
 * renderer to the game's render-target pass before the base update runs. Leaving the update/render
 * loop takes it out again.
 */
using Evtero.Components;
using Evtero.Content;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;

namespace Evtero.Scene.V2
{
	public class Blur2SceneObject : SceneObject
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
		/// Adds this type's entries first, then hands the same map to SceneObject so the base
		/// properties are added to it too.
		/// </summary>
		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<Blur2SceneObject, Size>("TargetSize",
				(o, v) => o.Renderer.Size = v,
				o => o.Renderer.Size);

			map.Register<Blur2SceneObject, bool>("Premultiplied",
				(o, v) => o.Renderer.Premultiplied = v,
				o => o.Renderer.Premultiplied,
				true);

			map.Register<Blur2SceneObject, float>("BlurWidth",
				(o, v) => o.Renderer.BlurWidth = v,
				o => o.Renderer.BlurWidth);

			map.Register<Blur2SceneObject, float>("BlurHeight",
				(o, v) => o.Renderer.BlurHeight = v,
				o => o.Renderer.BlurHeight);

			// Mode is stored as an int and cast both ways, so any integer reaches the renderer
			// unchecked.
			map.Register<Blur2SceneObject, int>("Mode",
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
			// Resolving ITextureSource on this object returns the renderer itself.
			map.Register<Blur2SceneObject, ITextureSource>(o => o.Renderer);

			return SceneObject.RegisterComponents(map);
		}

		///////////////////////////////////////////////////////////////////////
		// ISceneObject
		//

		public readonly BlurTextureRenderer Renderer;

		public Blur2SceneObject(Game game)
			: base(game)
		{
			Renderer = new BlurTextureRenderer(RenderSupport);
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);

			if(!inLoop)
			{
				// Only the exit case is handled here, because Update is what adds the renderer
				// back on each pass.
				Game.RenderTargetPass.Remove(Renderer);
			}
		}

		public override void Update(
			GameTime time,
			TransformModel transform,
			ColorCorrectionModel colorCorrectionModel,
			AbstractModel[] customModels)
		{
			// The renderer is added on every Update call, before the children are updated by the
			// base.
			Game.RenderTargetPass.Add(Renderer);
			base.Update(time, transform, colorCorrectionModel, customModels);
		}
	}
}
