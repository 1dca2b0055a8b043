/*
 * Picks the matching wrapper for a game component, testing for AbstractNode before SceneObject.
 */
using Evtero.Components;
using Evtero.Scene.V3;
using Evtero.Scene.V2;

namespace Evtero.Scene.V2ToV3Migration
{
	public static class WrapperBuilder
	{
		public static INodeWrapper BuildWrapper(GameComponent component)
		{
			AbstractNode node = component as AbstractNode;
			if (node != null)
			{
				return new NodeWrapper(node);
			}
			SceneObject scene = component as SceneObject;
			if (scene != null)
			{
				return new SceneObjectWrapper(scene);
			}
			// Components of neither kind yield null, so callers must handle it.
			return null;
		}
	}
}
