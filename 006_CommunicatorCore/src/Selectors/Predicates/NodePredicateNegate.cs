/*
 * Wraps one predicate to invert it; the operand cannot be replaced after construction.
 */
namespace Communicator.Core.Selectors.Predicates
{
    public class NodePredicateNegate : NodePredicate
    {
        public NodePredicateNegate(NodePredicate predicate)
        {
            Predicate = predicate;
        }

        public NodePredicate Predicate { get; private set; }
    }
}
