/*
 * Exposes the SceneObject wrapped by Node2SceneObject as type T.
 */
using Evtero.Scene.V2;
using Evtero.Scene.V2ToV3Migration;
using Evtero.Scene.V3;

namespace Evtero.Ext.Scene
{
    public class Node2SceneObject<T> : Node2SceneObject where T : SceneObject
    {
        public Node2SceneObject(Game game, SceneObject sceneObject) : base(game, sceneObject)
        {
        }

        public T SceneObject
        {
            // The cast runs on every access and throws if the wrapped object is not a T.
            get { return (T)base.SceneObject; }
        }
    }
}
