namespace Communicator.Core
{
    /// <summary>
    /// Values are fixed at 0 to 2 and may be sent as numbers. Only Exited is described as safe.
    /// Entering and Entered are marked as times when actions may still be running.
    /// </summary>
    public enum StateMachineStatus
    {
        /// <summary>
        /// Safe state
        /// </summary>
        Exited = 0,
        /// <summary>
        /// Some <see cref="Evtero.IE.IStarter"/> is in OnEnter starts some actions
        /// </summary>
        Entering = 1,
        /// <summary>
        /// Some <see cref="Evtero.IE.IStarter"/> is in OnExited starts some actions
        /// </summary>
        Entered = 2,
    }
}
