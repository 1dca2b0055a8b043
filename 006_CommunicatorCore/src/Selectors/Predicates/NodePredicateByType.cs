using System.Diagnostics.CodeAnalysis;

namespace Communicator.Core.Selectors.Predicates
{
    /// <summary>
    /// Predicate which is <see langword="true"/> for <see cref="NodeSelector"/>
    /// with <see cref="NodeSelector.NodeId"/> which names a type with <see cref="ObjectID"/> prefix
    /// </summary>
    public sealed class NodePredicateByType : NodePredicate
    {
        /// <summary>
        /// Gets or sets whether include base types or don't
        /// </summary>
        public bool CheckBaseTypes { get; set; }
        /// <summary>
        /// Gets or sets <see cref="NodeSelector.NodeId"/> test node has
        /// </summary>
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        public string Type { get; set; }
        /// <summary>
        /// Open this node chain toString function
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Always names the base-type setting, for example ByType(Button).ExcludeBaseTypes().
            // CheckBaseTypes defaults to false.
            return string.Format("ByType({0}).{1}", Type,
                CheckBaseTypes ? "IncludeBaseTypes()" : "ExcludeBaseTypes()");
        }

    }
}
