/*
 * Runs synchronous marshals inline when called on the captured thread and otherwise sends them,
 * blocking the caller. Asynchronous marshals are always posted, even from the captured thread, so
 * they run later.
 */
using System;

namespace Evtero.Threading
{
    public class GameThreadEnvironment : AbstractThreadEnvironment
    {
        public override void Marshal(Action action)
        {
            if (Environment.CurrentManagedThreadId == ThreadId)
                action();
            else
                DoMarshal(action);
        }

        public override void Marshal<T>(Action<T> action, T state)
        {
            if (Environment.CurrentManagedThreadId == ThreadId)
                action(state);
            else
                DoMarshal(action, state);
        }

        public override void MarshalAsync(Action action) => DoMarshalAsync(action);
    
        public override void MarshalAsync<T>(Action<T> action, T state) => DoMarshalAsync(action, state);
    }
}
