/*
 * Hides a component while something else is shown and makes it visible again on release; only the
 * most recently processed component is restored, and release before any process does nothing.
 */
using Evtero.Components;
using Evtero.Scene.V3;

namespace ZALVETIA.Common.UserInterface.ShowingProcessors
{
    internal class CanvasProcessor : INodeShowingProcessor<GameComponent>
    {
        private GameComponent _component;

        public void Process(GameComponent component)
        {
            _component = component;
            _component.Hidden = true;
        }

        public void Release()
        {
            if (_component != null)
            {
                _component.Hidden = false;
            }
        }
    }
}
