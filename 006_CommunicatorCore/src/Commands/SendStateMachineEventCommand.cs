namespace Communicator.Core.Commands
{
    /// <summary>
    /// Sends the named event to the state machine of the node chosen by the selector.
    /// </summary>
    public class SendStateMachineEventCommand
    {
        public string EventName { get; set; }

        /// <summary>
        /// Path to start searching a node from
        /// </summary>
        public NodeSelector Selector { get; set; }
    }
}
