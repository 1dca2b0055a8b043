/*
 * Renders its sorted children through a DrawableCollectionRenderer in the game's render target
 * pass instead of during the normal draw, which does nothing here. The renderer joins that pass
 * when the node enters the update and render loop, and leaves it when the node exits. Adding or
 * removing a child, or calling the scripted Invalidate method, marks the renderer dirty, and the
 * scripted Clear method sets its ClearFrame flag. The renderer is also exposed as the node's
 * ITextureSource component.
 */
using Evtero.Components;
using Evtero.Graphics.States;
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Renderers;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	public class RenderTargetSceneObject : SceneObject
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());
		public static readonly MethodMap MethodMap = RegisterMethods(new MethodMap());
		public static readonly ComponentMap ComponentMap = RegisterComponents(new ComponentMap());

		private readonly TransformModel _transformModel;

		private readonly ColorCorrectionModel _colorCorrection;

		public readonly DrawableCollectionRenderer<SceneObject> Renderer;

		public int Width;

		public int Height;

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			// Most of these properties read and write the renderer directly, so script changes go
			// straight to it.
			map.Register(nameof(Renderer.CoordinateSystem),
				(RenderTargetSceneObject o, Rectangle v) => o.Renderer.CoordinateSystem = v, o => o.Renderer.CoordinateSystem, default(Rectangle));
			map.Register<RenderTargetSceneObject, int>(nameof(Width),
				(o, v) => o.Width = v, o => o.Width, 0);
			map.Register<RenderTargetSceneObject, int>(nameof(Height),
				(o, v) => o.Height = v, o => o.Height, 0);
			map.Register<RenderTargetSceneObject, bool>(nameof(Renderer.Premultiplied),
				(o, v) => o.Renderer.Premultiplied = v, o => o.Renderer.Premultiplied, true);
			// Mode and ClearMode are stored as ints and cast to their enums, with 0 as the
			// default.
			map.Register<RenderTargetSceneObject, int>(nameof(Renderer.Mode),
				(o, v) => o.Renderer.Mode = (RenderTargetRendererMode)v, o => (int)o.Renderer.Mode, 0);
			map.Register<RenderTargetSceneObject, int>(nameof(Renderer.ClearMode),
				(o, v) => o.Renderer.ClearMode = (ClearMode)v, o => (int)o.Renderer.ClearMode, 0);
			map.Register(nameof(Renderer.ClearColor),
				(RenderTargetSceneObject o, Color v) => o.Renderer.ClearColor = v, o => o.Renderer.ClearColor, default(Color));
			return SceneObject.RegisterProperties(map);
		}

		protected static MethodMap RegisterMethods(MethodMap map)
		{
			map.Register<RenderTargetSceneObject>(nameof(Invalidate), (node) => node.Invalidate());
			map.Register<RenderTargetSceneObject>("Clear", (node) => node.Renderer.ClearFrame = true);
			return SceneObject.RegisterMethods(map);
		}

		protected static ComponentMap RegisterComponents(ComponentMap map)
		{
			map.Register<RenderTargetSceneObject, ITextureSource>(o => o.Renderer);
			return SceneObject.RegisterComponents(map);
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public override MethodMap GetMethodMap()
		{
			return MethodMap;
		}

		public override ComponentMap GetComponentMap()
		{
			return ComponentMap;
		}

		public RenderTargetSceneObject(Game game) : base(game)
		{
			_transformModel = new TransformModel();
			_colorCorrection = new ColorCorrectionModel();
			_transformModel.CalculateWorldParams();
			_colorCorrection.CalculateWorldParams();
			// The renderer receives SortedChildren, so it draws the children from that collection.
			Renderer = new DrawableCollectionRenderer<SceneObject>(RenderSupport, RenderStates, SortedChildren);
			// The renderer is added to the render target pass when this node enters the update and
			// render loop, or when the device becomes ready while it is in the loop.
			GraphicsDevice.DeviceReady += GraphicsDevice_ContextReady;
		}

		/// <summary>
		/// Runs when the device becomes ready, and adds the renderer back only while the node is in
		/// the loop.
		/// </summary>
		private void GraphicsDevice_ContextReady()
		{
			if (InUpdateRenderLoop)
			{
				Game.RenderTargetPass.Add(Renderer);
			}
		}

		public void Invalidate()
		{
			OnInvalidate();
		}

		/// <summary>
		/// Virtual, so subclasses can add work to every invalidation, including the ones caused by
		/// child changes.
		/// </summary>
		protected virtual void OnInvalidate()
		{
			Renderer.Dirty = true;
		}

		protected override void OnChildAdded(SceneObject node)
		{
			base.OnChildAdded(node);
			// Invalidation runs after the base has finished handling the new child.
			OnInvalidate();
		}

		protected override void OnChildRemoved(SceneObject node, ComponentRemoveMode mode)
		{
			base.OnChildRemoved(node, mode);
			OnInvalidate();
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			if (!inLoop)
			{
				Game.RenderTargetPass.Remove(Renderer);
			}
			else
			{
				Game.RenderTargetPass.Add(Renderer);
			}
		}

		/// <summary>
		/// Draws nothing, so the children show up only in the renderer's output.
		/// </summary>
		public override void Draw(RenderContext renderContext)
		{
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unsubscribes from DeviceReady so that a later device-ready event does not add
				// this node's renderer to the pass again after disposal.
				GraphicsDevice.DeviceReady -= GraphicsDevice_ContextReady;
			}
			base.Dispose(disposing);
		}
	}
}
