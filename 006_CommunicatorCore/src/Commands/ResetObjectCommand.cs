namespace Communicator.Core.Commands
{
    /// <summary>
    /// Rewrite some object property
    /// </summary>
    public class ResetObjectCommand
    {
        /// <summary>
        /// Path to start searching a node from
        /// </summary>
        public NodeSelector Selector { get; set; }
    }
}
