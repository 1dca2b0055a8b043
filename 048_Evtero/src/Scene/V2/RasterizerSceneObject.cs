/*
 * Applies scissor clipping to its subtree. RasterizerModel holds the scissor rectangle and its
 * enable flag, which are both script properties. The model is recalculated from the world
 * transform after each update. At draw time the node fills its own rasterizer context from the
 * states on top of the batch stack: it chooses a viewport, maps the world scissor to screen space
 * through the projection planes and that viewport, and picks a matching rasterizer state before
 * the base draw.
 */
using Evtero.Components;
using Evtero.Graphics;
using Evtero.Graphics.Batching;
using Evtero.Graphics.States;
using Evtero.Models;
using Evtero.Utils;

namespace Evtero.Scene.V2
{
	public class RasterizerSceneObject : SceneObject
	{
		public static readonly PropertyMap PropertyMap = RegisterProperties(new PropertyMap());

		public readonly RasterizerModel RasterizerModel;

		protected static PropertyMap RegisterProperties(PropertyMap map)
		{
			map.Register<RasterizerSceneObject, bool>("ScissorEnable", (o, v) => o.RasterizerModel.ScissorEnable = v, o => o.RasterizerModel.ScissorEnable, false);
			map.Register("Scissor", (RasterizerSceneObject o, Rectangle v) => o.RasterizerModel.Scissor = v, o => o.RasterizerModel.Scissor, default(Rectangle));
			return SceneObject.RegisterProperties(map);
		}

		public override PropertyMap GetPropertyMap()
		{
			return PropertyMap;
		}

		public RasterizerSceneObject(Game game) : base(game)
		{
			RasterizerModel = new RasterizerModel();
			// Starts with scissor and viewport both disabled. Draw overwrites the viewport,
			// scissor and state every frame.
			RenderStates.RasterizerContext = new RasterizerContext(RenderSupport.RasterizerStatesManager.ScissorDisableViewPortDisable);
		}

		protected override void OnActiveChanged()
		{
			RasterizerModel.Dirty = true;
			base.OnActiveChanged();
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, colorModel, customModels);
			// This runs after the base update, so Calculate sees this frame's TransformModel.
			RasterizerModel.Calculate(TransformModel);
		}

		public override void Draw(RenderContext renderContext)
		{
			var states = renderContext.BatchStateManager.PeekStates();
			// When no context has been pushed, the default rasterizer context is used.
			var rasterizerState = states.RasterizerContext ?? RenderSupport.DefaultRasterizerContext;
			ref readonly var rasterizerStateDescription = ref rasterizerState.State.Description;
			// If the enclosing state has no explicit viewport, the whole current target is used.
			// For example, a 1280x720 target gives a viewport of 0, 0, 1280, 720.
			if (!rasterizerStateDescription.ViewPortEnable)
			{
				var targetView = renderContext.DeviceContext.CurrentTargetView;
				RenderStates.RasterizerContext.ViewPort.Left = 0;
				RenderStates.RasterizerContext.ViewPort.Top = 0;
				RenderStates.RasterizerContext.ViewPort.Width = targetView.Width;
				RenderStates.RasterizerContext.ViewPort.Height = targetView.Height;
			}
			else
			{
				RenderStates.RasterizerContext.ViewPort = rasterizerState.ViewPort;
			}
			// When no projection state has been pushed, the default projection's planes are used.
			ref var planes = ref (states.ProjectionState ?? RenderSupport.DefaultProjectionState).Description.Planes;
			ViewPort.ScreenRectangle(ref RasterizerModel.WorldScissor, ref planes, ref RenderStates.RasterizerContext.ViewPort, ref RenderStates.RasterizerContext.Scissor);
			// Keeps the enclosing viewport-enable setting and combines it with this node's scissor
			// flag.
			RenderStates.RasterizerContext.State = RenderSupport.RasterizerStatesManager.GetState(RasterizerModel.ScissorEnable, rasterizerStateDescription.ViewPortEnable);
			base.Draw(renderContext);
		}
	}
}
