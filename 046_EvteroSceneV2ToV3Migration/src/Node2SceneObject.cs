/*
 * Lets a SceneObject live inside the node tree. Each event, initialization, state machine restart,
 * loop change, update, draw and disposal first runs the ContainerNode base behavior and then
 * forwards to the wrapped SceneObject. Deinitialization runs in the reverse order, so the
 * SceneObject is torn down before the base.
 */
using Evtero.Models;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Fsm;

namespace Evtero.Scene.V2ToV3Migration
{
	public class Node2SceneObject : ContainerNode
	{
		private readonly AbstractModel[] _customModels;

		public readonly SceneObject SceneObject;

		public Node2SceneObject(Game game, SceneObject sceneObject)
		: base(game)
		{
			// Allocated once, with one slot per registered model type, and refilled on every
			// Update.
			_customModels = new AbstractModel[ModelsRegistrator.DefaultModelsRegistrator.ModelsCount];
			SceneObject = sceneObject;
		}

		protected override void ProceedToChildren(Event e)
		{
			base.ProceedToChildren(e);
			SceneObject.SendEvent(e);
		}

		public override void RestartStateMachine()
		{
			base.RestartStateMachine();
			SceneObject.RestartStateMachine();
		}

		protected override void OnInitialize()
		{
			base.OnInitialize();
			SceneObject.Initialize();
		}

		protected override void OnDeinitialize()
		{
			SceneObject.Deinitialize();
			base.OnDeinitialize();
		}

		public override void SetInUpdateRenderLoop(bool inLoop)
		{
			base.SetInUpdateRenderLoop(inLoop);
			SceneObject.SetInUpdateRenderLoop(inLoop);
		}

		public override void Update(GameTime time, TransformModel transformModel, AbstractModel[] customModels)
		{
			base.Update(time, transformModel, customModels);
			// A missing color correction entry falls back to the identity model, so the
			// SceneObject always receives a non-null color model.
			var colorModel = (ColorCorrectionModel) customModels[ColorCorrectionModel.IntType] ?? ColorCorrectionModel.Identity;
			// The SceneObject is handed this node's own array rather than the caller's.
			_customModels.CopyFrom(customModels);
			SceneObject.Update(time, transformModel, colorModel, _customModels);
		}

		public override void Draw(RenderContext renderContext)
		{
			base.Draw(renderContext);
			SceneObject.Draw(renderContext);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				SceneObject.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
