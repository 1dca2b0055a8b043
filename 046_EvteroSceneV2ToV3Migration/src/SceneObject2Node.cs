/*
 * Hosts an AbstractNode inside a SceneObject, the mirror of Node2SceneObject. Events,
 * initialization, restart, loop membership, update, drawing and disposal run the SceneObject base
 * first and then the node; deinitialization runs the node first.
 */
using Evtero.Graphics;
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Events;

namespace Evtero.Scene.V2ToV3Migration
{
	public class SceneObject2Node : SceneObject
	{
		public readonly AbstractNode Node;

		public SceneObject2Node(Game game, AbstractNode node)
		: base(game)
		{
			Node = node;
		}

		protected override void ProceedToChildren(Event e)
		{
			base.ProceedToChildren(e);
			Node.SendEvent(e);
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			Node.Initialize();
		}

		protected override void OnDeinitialize()
		{
			Node.Deinitialize();
			base.OnDeinitialize();
		}

		public override void RestartStateMachine()
		{
			base.RestartStateMachine();
			Node.RestartStateMachine();
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			Node.SetInUpdateRenderLoop(inLoop);
		}

		public override void Update(GameTime time, TransformModel transformModel, ColorCorrectionModel colorModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, colorModel, customModels);
			// The separate color model is written into the base's ProcessedCustomModels slot, so
			// the node, which takes only a model array, still sees it.
			ProcessedCustomModels[ColorCorrectionModel.IntType] = colorModel;
			Node.Update(time, transformModel, ProcessedCustomModels);
		}

		protected override void DrawInOrder(RenderContext renderContext)
		{
			base.DrawInOrder(renderContext);
			// This hooks DrawInOrder, so the node draws after the base's own ordered drawing.
			Node.Draw(renderContext);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Node.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
