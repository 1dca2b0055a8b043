namespace Communicator.Core.Selectors.Predicates
{
    /// <summary>
    /// Predicate which is <see langword="true"/> for <see cref="NodeSelector"/>
    /// with <see cref="NodeSelector.NodeId"/> match regex <see cref="NodeIdRegex"/>
    /// </summary>
    public sealed class NodePredicateByIdRegex : NodePredicate
    {
        /// <summary>
        /// Gets or sets regex to test node has
        /// </summary>
        public string NodeIdRegex { get; set; }
        /// <summary>
        /// Open this node chain toString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The pattern is kept as text and is not checked here, so an invalid regex is only
            // found when the predicate is evaluated.
            return string.Format("ByIdRegex({0})", NodeIdRegex);
        }
    }
}
