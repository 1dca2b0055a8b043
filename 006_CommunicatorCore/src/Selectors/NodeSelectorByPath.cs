namespace Communicator.Core.Selectors
{
    /// <summary>
    /// Simple select start node
    /// </summary>
    public class NodeSelectorByPath : NodeSelector
    {
        /// <summary>
        /// Make node selector, which select node with exact <see cref="NodeSelector"/> path
        /// </summary>
        /// <param name="path"></param>
        public NodeSelectorByPath(NodePath path)
        {
            // Only the path is set here. The visibility predicate is left as the base class
            // initialises it.
            Path = path;
        }
        public NodeSelectorByPath() { }
        /// <summary>
        /// Path to node to start with
        /// </summary>

        public NodePath Path { get; set; }
        public override string ToString()
        {
            // The path is not included in this text, so two selectors with different paths print
            // the same.
            return $"ByPath(){{{VisibilityPredicate}}}";
        }
  }
}
