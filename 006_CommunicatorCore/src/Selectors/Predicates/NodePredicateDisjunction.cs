/*
 * Any-of predicate whose operands Or inlines when chaining. The parameterless constructor gives an
 * empty array rather than null.
 */
namespace Communicator.Core.Selectors.Predicates
{
    public class NodePredicateDisjunction : NodePredicate
    {
        public NodePredicateDisjunction(params NodePredicate[] predicates)
        {
            Predicates = predicates;
        }

        public NodePredicateDisjunction()
        {
            Predicates = new NodePredicate[0];
        }

        public NodePredicate[] Predicates { get; set; }
    }
}
