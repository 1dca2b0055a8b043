/*
 * All-of predicate whose operands And inlines into its own list. The parameterless constructor
 * gives an empty array rather than null.
 */
namespace Communicator.Core.Selectors.Predicates
{
    public class NodePredicateConjunction : NodePredicate
    {
        public NodePredicateConjunction(params NodePredicate[] predicates)
        {
            Predicates = predicates;
        }

        public NodePredicateConjunction()
        {
            Predicates = new NodePredicate[0];
        }

        public NodePredicate[] Predicates { get; set; }
    }
}
