/*
 * Combines node predicates into flattened trees and returns new objects. And and Or concatenate
 * left with the right operands, inline members of operands of the same kind, and fold constant
 * cases. Not flips a constant or wraps anything else in a negation.
 */
namespace Communicator.Core.Selectors.Predicates
{
    using System.Linq;
    public static class NodePredicateExtensions
    {
        public static NodePredicate And(this NodePredicate left, params NodePredicate[] right)
        {
            // The lambda sets this flag during the lazy SelectMany, and it is read only after
            // ToArray forces enumeration. Once a ConstFalse appears, the result is ConstFalse; for
            // example, ById.And(ConstFalse, ByType) returns ConstFalse.
            var alwaysFalse = false;
            var npredicates = new[] { left }
                .Concat(right)
                .SelectMany(predicate =>
                    {
                        if(predicate is NodePredicateConst && ((NodePredicateConst)predicate).Value == false)
                        {
                            alwaysFalse = true;
                        }
                        if(alwaysFalse)
                        {
                            return Enumerable.Empty<NodePredicate>();
                        }
                        if (predicate is NodePredicateConjunction casted)
                        {
                            return casted.Predicates;
                        }
                        else
                        {
                            return new[] { predicate };
                        }
                    }).ToArray();
            if(alwaysFalse)
            {
                return NodePredicateConst.ConstFalse;
            }
            // The list is empty only when the operands were empty conjunctions, so new
            // NodePredicateConjunction().And() gives ConstTrue.
            if (npredicates.Length == 0)
            {
                return NodePredicateConst.ConstTrue;
            }
            else
            {
                return new NodePredicateConjunction(npredicates);
            }
        }

        public static NodePredicate Or(
            this NodePredicate left,
            params NodePredicate[] right)
        {
            // Constant operands add no members, and only-false constants yield ConstFalse.
            // Disjunctions are inlined, so ById(a).Or(ById(b)).Or(ById(c)) becomes one
            // three-member disjunction.
            var allFalse = true;
            var npredicates = new[] { left }
                .Concat(right)
                .SelectMany(predicate =>
                {
                    if (predicate is NodePredicateConst)
                    {
                        if (((NodePredicateConst)predicate).Value)
                        {
                            allFalse = false;
                        }
                        return Enumerable.Empty<NodePredicate>();
                    }
                    allFalse = false;
                    if (predicate is NodePredicateDisjunction casted)
                    {
                        return casted.Predicates;
                    }
                    else
                    {
                        return new[] { predicate };
                    }
                }).ToArray();
            if (allFalse)
            {
                return NodePredicateConst.ConstFalse;
            }
            if (npredicates.Length == 0)
            {
                return NodePredicateConst.ConstTrue;
            }
            else
            {
                return new NodePredicateDisjunction(npredicates);
            }
        }

        /// <summary>
        /// Not(ConstTrue) returns a new ConstFalse, while an existing negation gains another
        /// wrapper layer.
        /// </summary>
        public static NodePredicate Not(this NodePredicate operand)
        {
            return (operand is NodePredicateConst)
                ? NodePredicateConst.FromValue(((NodePredicateConst)operand).Value == false)
                : new NodePredicateNegate(operand);
        }
    }
}
