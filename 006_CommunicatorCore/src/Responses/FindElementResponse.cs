namespace Communicator.Core.Responses
{
    /// <summary>
    /// Find element request response
    /// </summary>
    public class FindElementResponse:AckResponse
    {
        /// <summary>
        /// Creates instance of <see cref="FindElementResponse"/>
        /// </summary>
        public FindElementResponse() : base() { }


        /// <summary>
        /// Gets Path to find element in scene graph
        /// </summary>
        public SceneNode Node { get; set; }
    }
}
