/*
 * Constant true or false predicate. ConstTrue and ConstFalse build a new instance on every access,
 * so compare their Value, not references. The public parameterless constructor yields Value false.
 */
namespace Communicator.Core.Selectors.Predicates
{
    public class NodePredicateConst : NodePredicate
    {
        public NodePredicateConst(){}

        public static NodePredicateConst ConstFalse { get { return FromValue(false); } }
        public static NodePredicateConst ConstTrue { get { return FromValue(true); } }
        public static NodePredicateConst FromValue(bool value) { return value ? new NodePredicateConst(true) : new NodePredicateConst(false); }

        public bool Value { get; set; }

        protected NodePredicateConst(bool value)
        {
            Value = value;
        }
    }
}
