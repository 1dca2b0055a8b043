namespace Nucleus.Delivery
{
    /// <summary>
    /// Available dispatch strategies
    /// </summary>
    public enum DispatchStrategy
    {
        /// <summary>
        /// Send event immediately, don't wait for confirmation
        /// </summary>
        Immediately,

        /// <summary>
        /// Send the event with the guarantee that it will be delivered exactly once in the order 
        /// </summary>
        Guaranteed
    }
    
    /// <summary>
    /// Kind of message payload, string or bytes.
    /// </summary>
    public enum PayloadType
    {
        String,
        Bytes
    }
    
    /// <summary>
    /// How messages are recovered, with the same two choices as DispatchStrategy.
    /// </summary>
    public enum RecoveryType
    {
        Immediately,
        Guaranteed
    }
}
