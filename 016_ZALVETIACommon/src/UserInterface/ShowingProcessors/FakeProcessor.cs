/*
 * No-op processor used as the default for any unset slot, so callers can always call Process and
 * Release without null checks.
 */
using Evtero;
using Evtero.Components;
using Evtero.Ext.Scene;
using Evtero.Scene.V2;
using Evtero.Scene.V3;
using SceneObject = Evtero.Scene.V2.SceneObject;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    internal class FakeProcessor<T> : INodeShowingProcessor<T> where T : GameComponent
    {
        public void Process(T sceneObject)
        {
        }

        public void Release()
        {
        }
    }
}
