using System;

namespace Core.Threading
{
    /// <summary>
    /// A thread that work can be posted to, as the core services see the game's threads.
    /// </summary>
    public interface IThreadEnvironment
    {
        /// <summary>
        /// Queues the action on the thread and returns at once.
        /// </summary>
        void MarshalAsync(Action action);
    }
}
