namespace Communicator.Core.Selectors.Predicates
{
    /// <summary>
    /// Predicate which is <see langword="true"/> for <see cref="NodeSelector"/>
    /// with <see cref="NodeSelector.NodeId"/> equals to <see cref="NodeId"/>
    /// </summary>
    public sealed class NodePredicateById : NodePredicate
    {
        /// <summary>
        /// Gets or sets <see cref="NodeSelector.NodeId"/> test node has
        /// </summary>
        public string NodeId { get; set; }
        /// <summary>
        /// Open this node chain toString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Used only for display. A null NodeId prints as ById().
            return string.Format("ById({0})", NodeId);
        }
    }
}
