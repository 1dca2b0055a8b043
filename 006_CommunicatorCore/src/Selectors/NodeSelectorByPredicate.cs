using Communicator.Core.Selectors.Predicates;

namespace Communicator.Core.Selectors
{
    /// <summary>
    /// Selects nodes by a predicate tree combined with a separate visibility predicate.
    /// </summary>
    public class NodeSelectorByPredicate : NodeSelector
    {
        /// <summary>
        /// Make default <see cref="NodeSelector"/> which use const true predicate
        /// </summary>
        public NodeSelectorByPredicate() : this(NodePredicateConst.ConstTrue)
        { }

        /// <summary>
        /// Make a <see cref="NodeSelector"/> where selection defines by <paramref name="predicate"/>
        /// </summary>
        /// <param name="predicate"></param>
        public NodeSelectorByPredicate(NodePredicate predicate)
        {
            Predicate = predicate;
            // Every constructor sets a fresh, unconstrained visibility predicate, so the
            // visibility setters never change a shared instance.
            VisibilityPredicate = NodePredicateByVisibility.IgnoreVisibility;
        }

        /// <summary>
        /// Predicate to apply
        /// </summary>
        public NodePredicate Predicate { get; private set; }

        public override string ToString()
        {
            return $"{Predicate}[{base.ToString()}]";
        }
    }
}
