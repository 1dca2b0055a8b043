namespace Communicator.Core.Commands.MTap
{
    /// <summary>
    /// Changes a property on the node at an exact path rather than one found by a selector.
    /// </summary>
    public class ChangeNodePropertyCommand
    {
        public string PropertyName { get; set; }

        public object Value { get; set; }

        /// <summary>
        /// Path to start searching a node from
        /// </summary>
        public NodePath Path { get; set; }
    }
}
