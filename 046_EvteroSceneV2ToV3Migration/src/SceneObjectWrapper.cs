/*
 * Adapts a SceneObject to INodeWrapper by forwarding each property to it.
 */
using Evtero.Fsm;
using Evtero.Models;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2ToV3Migration
{
	public class SceneObjectWrapper : INodeWrapper
	{
		private readonly SceneObject _sceneObject;

		public SceneObjectWrapper(SceneObject sceneObject)
		{
			_sceneObject = sceneObject;
		}

		public TransformModel TransformModel
		{
			get { return _sceneObject.TransformModel; }
		}

		public bool HasFramePulse
		{
			// Every SceneObject exposes a frame pulse and a state machine, so both flags are
			// always true, unlike NodeWrapper's ControlNode test.
			get { return true; }
		}

		public IFramePulse FramePulse
		{
			get { return _sceneObject.FramePulse; }
		}

		public bool HasState
		{
			get { return true; }
		}

		public BaseState State
		{
			get { return _sceneObject.StateMachine; }
		}

		public Rectangle BoundingRect
		{
			get { return _sceneObject.BoundingRect; }
		}
	}
}
