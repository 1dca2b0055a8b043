/*
 * Abstract base for selectors. Any and None wrap constant true and false predicates. StartFrom
 * links to a parent selector whose first match becomes the search root; JsonIgnore leaves
 * StartFrom out of JSON, while Next is serialised. getRoot follows the StartFrom links to the
 * selector that has none.
 */
using Communicator.Core.Selectors;
using Communicator.Core.Selectors.Predicates;
using Newtonsoft.Json;

namespace Communicator.Core
{
    public abstract class NodeSelector
    {
        #region Constructors

        protected NodeSelector()
        {
        }

        #endregion Constructors

        #region Public Static Properties

        public static readonly NodeSelector Any = new NodeSelectorByPredicate(NodePredicateConst.ConstTrue);
        public static readonly NodeSelector None = new NodeSelectorByPredicate(NodePredicateConst.ConstFalse);

        #endregion Public Static Properties

        #region Public Properties

        [JsonIgnore]
        public NodeSelector StartFrom { get; set; }

        public NodeSelector Next { get; set; }

        public NodePredicateByVisibility VisibilityPredicate { get; set; }

        #endregion Public Properties

        #region Public Methods And Operators

        public NodeSelector Then(NodeSelectorByPredicate then)
        {
            // MemberwiseClone makes a shallow copy, so a shared selector such as Any can be
            // chained without being changed. The copy still shares the original's reference
            // members, such as its predicate.
            var result = (NodeSelector) then.MemberwiseClone();
            result.StartFrom = this;
            return result;
        }

        public NodeSelector getRoot()
        {
            var me = this;
            while (me.StartFrom != null)
                me = me.StartFrom;

            return me;
        }

        public NodeSelector ThenNext(NodeSelectorByPredicate then)
        {
            var result = (NodeSelector) then.MemberwiseClone();
            result.StartFrom = this;
            Next = result;
            return result;
        }

        #endregion Public Methods And Operators
    }
}
