/*
 * Permits only posting to the captured context: both synchronous Marshal overloads throw
 * NotSupportedException, and MarshalAsync queues the action through Post.
 */
using System;

namespace Evtero.Threading
{
    public class MainThreadEnvironment : AbstractThreadEnvironment
    {
        public override void Marshal(Action action) => throw new NotSupportedException("Sync marshal to main thread not supported");
    
        public override void Marshal<T>(Action<T> action, T state) => throw new NotSupportedException("Sync marshal to main thread not supported");

        public override void MarshalAsync(Action action) => DoMarshalAsync(action);

        public override void MarshalAsync<T>(Action<T> action, T state) => DoMarshalAsync(action, state);
    }
}
