/*
 * SceneObjectLayer passes root lookup, sending and processing of events straight to the
 * SceneObject. EventPropagator builds the generic propagator with that layer and sets its touch
 * and pointer strategies for scene objects.
 */
using Evtero.Events;

namespace Evtero.Scene.V2
{
	public class SceneObjectLayer : ISceneLayer<SceneObject>
	{
		public SceneObject GetRoot(SceneObject sceneObject)
		{
			return sceneObject.Root;
		}

		public void SendEvent(SceneObject sceneObject, Event e)
		{
			sceneObject.SendEvent(e);
		}

		public void ProcessEvent(SceneObject sceneObject, Event e)
		{
			sceneObject.ProcessEvent(e);
		}
	}

	public class EventPropagator : DefaultEventPropagator<SceneObject>
	{
		public EventPropagator(SceneObject root)
			: base(root, new SceneObjectLayer())
		{
			TouchEventStrategy = new TouchEventPropagatorStrategy<SceneObject>();
			PointerEventStrategy = new PointerEventPropagatorStrategy<SceneObject>();
		}
	}
}
