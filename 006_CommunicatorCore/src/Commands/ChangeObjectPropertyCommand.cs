namespace Communicator.Core.Commands
{
    /// <summary>
    /// Command to change some property of some object
    /// </summary>
    public class ChangeObjectPropertyCommand
    {
        /// <summary>
        /// Gets or sets the name of property to change
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the value to assigned to property object may be also changed by game
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Path to start searching a node from
        /// </summary>
        public NodeSelector Selector { get; set; }
    }
}
