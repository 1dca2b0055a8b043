/*
 * Sealed pairing of an Evtero event with the selector of its target node.
 */
namespace Communicator.Core.Commands
{
    public sealed class SimulateEventCommand
    {
        public Evtero.Events.Event Event { get; set; }

        public NodeSelector NodeSelector { get; set; }
    }
}
