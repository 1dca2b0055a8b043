namespace Communicator.Core.Commands
{
    /// <summary>
    /// Command to get current object information requested id got from <see cref="SceneNode"/>
    /// </summary>
    public class GetObjectCommand
    {
        /// <summary>
        /// Gets or sets flags of object-state menubar to include in response
        /// </summary>
        public ObjectState State { get; set; }

        /// <summary>
        /// Path to root object to start
        /// </summary>
        public NodeSelector Selector { get; set; }
    }
}
