using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.Components;

namespace Evtero.Scene.V3._3D
{
	/// <summary>
	/// A 3D container that pushes its blend, sampler, rasterizer, depth-stencil, projection and
	/// effect states around its children's drawing, as RenderStatesNode does for 2D nodes.
	/// </summary>
	public class RenderStates3DNode : Container3DNode
	{
		public readonly RenderStatesComponent RenderStates = new RenderStatesComponent();

		private AbstractModel[] _customModels = AbstractNode.EmptyModelCollection;

		public RenderStates3DNode(Game game, int capacity = 0) : base(game, capacity)
		{
		}

		public override void Update(GameTime time, Transform3DModel transformModel, AbstractModel[] customModels)
		{
			// Kept for binding the models to this node's effect when it draws.
			_customModels = customModels;
			base.Update(time, transformModel, customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			if (RenderStates.StatesFlags != 0)
			{
				ModelEffectBinder.DefaultModelEffectBinder.ApplyModelsToEffect(_customModels, RenderStates.Effect);
				renderContext.BatchStateManager.PushStates(
					RenderStates.BlendState,
					RenderStates.SamplerState,
					RenderStates.RasterizerContext,
					RenderStates.DepthStencilState,
					RenderStates.ProjectionState,
					RenderStates.Effect);
				base.Draw(renderContext);
				renderContext.BatchStateManager.PopStates();
			}
			else
			{
				base.Draw(renderContext);
			}
		}
	}
}
