/*
 * Adapts scene nodes to the event system's layer interface by forwarding root lookup, event
 * sending and event processing to the node itself.
 */
using Evtero.Events;

namespace Evtero.Scene.V3
{
    public class NodeLayer
        : ISceneLayer<AbstractNode>
    {
        public AbstractNode GetRoot(AbstractNode node)
        {
            return node.Root;
        }

        public void SendEvent(AbstractNode node, Event e)
        {
            node.SendEvent(e);
        }

        public void ProcessEvent(AbstractNode node, Event e)
        {
            node.ProcessEvent(e);
        }
    }
}
