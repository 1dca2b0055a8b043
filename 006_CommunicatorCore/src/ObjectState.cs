namespace Communicator.Core
{
    using System;

    /// <summary>
    /// Parts of object state to include in response
    /// </summary>
    [Flags]
    public enum ObjectState
    {
        /// <summary>
        /// Bit flags. All is 7, which is Properties, StateMachine and Children combined.
        /// </summary>
        None = 0,
        Properties = 1,
        StateMachine = 2,
        Children = 4,
        All = 7,
        Hierarchy = Children,
    }
}
