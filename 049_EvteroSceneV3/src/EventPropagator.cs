/*
 * Sets up the default event propagator for scene nodes, routing through a NodeLayer and swapping
 * in node-typed touch and pointer strategies.
 */
using Evtero.Events;

namespace Evtero.Scene.V3
{
    public class EventPropagator
        : DefaultEventPropagator<AbstractNode>
    {
        public EventPropagator(AbstractNode root)
            : base(root, new NodeLayer())
        {
            // Strategy modifications
            TouchEventStrategy = new TouchEventPropagatorStrategy<AbstractNode>();
            PointerEventStrategy = new PointerEventPropagatorStrategy<AbstractNode>();
        }
    }
}
