namespace Communicator.Core.Commands
{
    /// <summary>
    /// Command to get current object information requested id got from <see cref="SceneNode"/>
    /// </summary>
    public class GetMultipleObjectsCommand
    {
        /// <summary>
        /// Gets or sets flags of object-state menubar to include in response
        /// </summary>
        public ObjectState State { get; set; }

        /// <summary>
        /// Path to root object to start
        /// </summary>
        public NodeSelector Selector { get; set; }

        /// <summary>
        /// Upper limit on the number of objects returned by this command.
        /// </summary>
        public int MaxObjects { get; set; }
    }
}
