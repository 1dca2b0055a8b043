/*
 * Marshals to its own captured thread, but synchronous calls also run inline when made on the game
 * environment's thread; only other threads block in Send. Asynchronous marshals are always posted.
 */
using System;

namespace Evtero.Threading
{
    public class SecondGfxThreadEnvironment : AbstractThreadEnvironment
    {
        private readonly IThreadEnvironment _gameThreadEnvironment;

        public SecondGfxThreadEnvironment(IThreadEnvironment gameThreadEnvironment) => _gameThreadEnvironment = gameThreadEnvironment;

        public override void Marshal(Action action)
        {
            // The game thread id is read at each call, so a rebind of the game environment through
            // AssignThread is seen here.
            if (Environment.CurrentManagedThreadId == _gameThreadEnvironment.ManagedThreadId || Environment.CurrentManagedThreadId == ThreadId)
                action();
            else
                DoMarshal(action);
        }

        public override void Marshal<T>(Action<T> action, T state)
        {
            if (Environment.CurrentManagedThreadId == _gameThreadEnvironment.ManagedThreadId || Environment.CurrentManagedThreadId == ThreadId)
                action(state);
            else
                DoMarshal(action, state);
        }

        public override void MarshalAsync(Action action) => DoMarshalAsync(action);
    
        public override void MarshalAsync<T>(Action<T> action, T state) => DoMarshalAsync(action, state);
    }
}
