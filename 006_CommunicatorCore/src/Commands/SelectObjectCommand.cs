namespace Communicator.Core.Commands
{
    /// <summary>
    /// Command to select an Element
    /// </summary>
    public class SelectObjectCommand
    {
        /// <summary>
        /// Gets or sets path of element
        /// </summary>
        public NodeSelector Selector { get; set; }
    }
}
