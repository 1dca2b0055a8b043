/*
 * Lets code that rotates an IRotateable turn a scene component; reading or writing Angle goes
 * straight through to the component's transform model, and nothing is cached here.
 */
using Evtero.Ext;
using Evtero.Scene.V2;
using Evtero.Components;

namespace ZALVETIA.Machines.Minigame.Common
{
    public class SceneObjectRotateableAdapter : IRotateable
    {
        private readonly GameComponent _sceneObject;

        public SceneObjectRotateableAdapter(GameComponent sceneObject)
        {
            _sceneObject = sceneObject;
        }
        public float Angle
        {
            get { return _sceneObject.GetTransformModel().Angle; }
            set { _sceneObject.GetTransformModel().Angle = value; }
        }
    }
}
