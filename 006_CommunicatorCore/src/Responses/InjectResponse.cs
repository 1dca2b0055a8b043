namespace Communicator.Core.Responses
{
    /// <summary>
    /// Timings for each stage of an injection, all in milliseconds.
    /// </summary>
    public class InjectResponse
    {
        /// <summary>
        /// Returns time taken for building the scene node from zip file in ms
        /// </summary>
        public long BuildTime { get; set; }

        /// <summary>
        /// Return time taken for loading scene node resources in ms
        /// </summary>
        public long LoadTime { get; set; }

        /// <summary>
        /// Returns time taken for initializing scene node game data in ms
        /// </summary>
        public long InitTime { get; set; }
    }
}
