using Evtero.Events;

namespace Evtero.Scene.V3
{
    /// <summary>
    /// Adapter that lets the generic event propagator reach the root of a node and deliver events
    /// to it.
    /// </summary>
    public class NodeLayer
        : ISceneLayer<AbstractNode>
    {
        public AbstractNode GetRoot(AbstractNode obj)
        {
            return obj.Root;
        }

        public void SendEvent(AbstractNode obj, Event e)
        {
            obj.SendEvent(e);
        }

        public void ProcessEvent(AbstractNode obj, Event e)
        {
            obj.ProcessEvent(e);
        }
    }
}
