/*
 * Fluent helpers for building node selectors. The And and Or methods leave the given selector
 * untouched and build a new NodeSelectorByPredicate, whose constructor resets visibility to
 * IgnoreVisibility. Visibility settings made earlier in a chain are therefore lost, so apply them
 * after the And and Or calls. The base-type and visibility methods mutate in place and return the
 * same instance. Those mutations can reach other selectors, because combined predicates reuse the
 * original operand objects and Exclude shares its VisibilityPredicate.
 */
using System;
using System.Linq;

namespace Communicator.Core.Selectors
{
    using Predicates;

    public static class NodeSelctorExtensions
    {
        /// <summary>
        /// Sets CheckBaseTypes on the Predicate itself when it is a type predicate; otherwise it
        /// sets every NodePredicateByType that is a direct member of a conjunction or disjunction.
        /// Type predicates nested deeper, or under a negation, are not reached. The method returns
        /// whether anything was set: a conjunction of ById and ByType returns true, while a lone
        /// ById returns false.
        /// </summary>
        private static bool TrySetCheckBaseTypes(NodeSelectorByPredicate selector, bool value)
        {
            switch (selector.Predicate)
            {
                case NodePredicateByType p:
                    p.CheckBaseTypes = value;
                    return true;
                case NodePredicateConjunction c:
                    var conjunctionChanged = false;
                    foreach (var byTypePredicate in c.Predicates.OfType<NodePredicateByType>())
                    {
                        conjunctionChanged = true;
                        byTypePredicate.CheckBaseTypes = value;
                    }
                    return conjunctionChanged;
                case NodePredicateDisjunction d:
                    var disjunctionChanged = false;
                    foreach (var byTypePredicate in d.Predicates.OfType<NodePredicateByType>())
                    {
                        disjunctionChanged = true;
                        byTypePredicate.CheckBaseTypes = value;
                    }
                    return disjunctionChanged;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes both values into the selector's existing VisibilityPredicate and returns that
        /// same selector.
        /// </summary>
        private static T SetVisibleAndActive<T>(T selector,
            bool? visible, bool? active) where T: NodeSelector
        {
            selector.VisibilityPredicate.Visible = visible;
            selector.VisibilityPredicate.Active = active;
            return selector;
        }

        /// <summary>
        /// The predicate becomes the current one ANDed with an id match. Because And flattens
        /// conjunctions, a default selector's ConstTrue plus ById gives a two-member conjunction,
        /// and further AndBy calls lengthen it rather than nest it.
        /// </summary>
        public static NodeSelectorByPredicate AndById(this NodeSelectorByPredicate selector, string id)
            => new NodeSelectorByPredicate(selector.Predicate.And(
                new NodePredicateById
                {
                    NodeId = id,
                }));

        public static NodeSelectorByPredicate AndByIdRegex(this NodeSelectorByPredicate selector, string regex)
            => new NodeSelectorByPredicate(selector.Predicate.And(
                new NodePredicateByIdRegex
                {
                    NodeIdRegex = regex,
                }));

        public static NodeSelectorByPredicate AndByType(this NodeSelectorByPredicate selector, string type)
            => new NodeSelectorByPredicate(selector.Predicate.And(
                new NodePredicateByType
                {
                    Type = type,
                }));

        public static NodeSelectorByPredicate OrById(this NodeSelectorByPredicate selector, string id)
            => new NodeSelectorByPredicate(selector.Predicate.Or(
                new NodePredicateById
                {
                    NodeId = id,
                }));

        public static NodeSelectorByPredicate OrByType(this NodeSelectorByPredicate selector, string type)
            => new NodeSelectorByPredicate(selector.Predicate.Or(
                new NodePredicateByType
                {
                    Type = type,
                }));

        /// <summary>
        /// Throws ArgumentException, with "selector" as its message, when no type predicate was
        /// reached. For example, a default selector extended only by AndById ends up as a
        /// ConstTrue-and-ById conjunction and throws here.
        /// </summary>
        public static NodeSelectorByPredicate IncludingBaseTypes(this NodeSelectorByPredicate selector)
        {
            if (!TrySetCheckBaseTypes(selector, true))
            {
                throw new ArgumentException(nameof(selector));
            }
            return selector;
        }

        public static NodeSelectorByPredicate ExcludingBaseTypes(this NodeSelectorByPredicate selector)
        {
            if (!TrySetCheckBaseTypes(selector, false))
            {
                throw new ArgumentException(nameof(selector));
            }
            return selector;
        }

        /// <summary>
        /// The result matches the original predicate AND NOT (exclusion predicate AND exclusion
        /// visibility). A non-null StartFrom on whatToExclude is rejected because it would
        /// otherwise be silently dropped. The new selector shares the original's
        /// VisibilityPredicate object instead of copying it.
        /// </summary>
        public static NodeSelector Exclude(this NodeSelectorByPredicate selector, NodeSelectorByPredicate whatToExclude)
        {
            if (whatToExclude.StartFrom != null)
            {
                throw new InvalidOperationException();
            }
            return new NodeSelectorByPredicate(
                    selector.Predicate.And(whatToExclude.Predicate.And(whatToExclude.VisibilityPredicate).Not()))
            {
                VisibilityPredicate = selector.VisibilityPredicate,
                StartFrom = selector.StartFrom,
            };
        }

        /// <summary>
        /// Each of the six visibility setters writes one field of the selector's
        /// VisibilityPredicate in place. Since that object may be shared, for example after
        /// Exclude, the change shows in every selector holding it.
        /// </summary>
        public static NodeSelector Visible(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Visible = true;
            return selector;
        }

        public static NodeSelector NotVisible(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Visible = false;
            return selector;
        }

        public static NodeSelector Active(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Active = true;
            return selector;
        }

        public static NodeSelector NotActive(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Active = false;
            return selector;
        }

        public static NodeSelector Hidden(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Hidden = true;
            return selector;
        }

        public static NodeSelector NotHidden(this NodeSelector selector)
        {
            selector.VisibilityPredicate.Hidden = false;
            return selector;
        }
    }
}
