namespace Communicator.Core.Selectors.Predicates
{
    using System;
    /// <summary>
    /// Predicate which is <see langword="true"/> for <see cref="NodeSelector"/>
    /// with some visibility criterion provided by <see cref="NodePredicateByVisibility"/> fields
    /// Not supposed to use directly
    /// </summary>
    /// <remarks>
    /// Not visible is not meat invisible, intermediate state is also exists
    /// </remarks>
    public class NodePredicateByVisibility : NodePredicate
    {
        /// <summary>
        /// Gets or sets whether by visibility or not
        /// </summary>
        public bool? Visible { get; set; }
        /// <summary>
        /// Gets or sets whether by active or not
        /// </summary>
        public bool? Active { get; set; }
        /// <summary>
        /// Gets or sets whether by hidden or not
        /// </summary>
        public bool? Hidden { get; set; }

        /// <summary>
        /// Gets predicate which checkings nothing
        /// </summary>
        public static NodePredicateByVisibility IgnoreVisibility => new NodePredicateByVisibility();
    }
}
