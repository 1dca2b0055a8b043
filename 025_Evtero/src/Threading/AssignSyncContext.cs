/*
 * Buffers posted callbacks until AssignContext is called on a thread with a context, then replays
 * them there in posting order and forwards later posts straight to it. Send is not supported, and
 * the context can be assigned only once.
 */
using System.Collections.Generic;
using System.Threading;
using Evtero.Threading;


namespace Evtero.Threading
{
    public class AssignSyncContext : SynchronizationContext
    {
        private struct Callback
        {
            public SendOrPostCallback Function;
            public object State;
        }
        
        private readonly List<Callback> _callbacks;
        private volatile SynchronizationContext _context;

        public AssignSyncContext()
        {
            _callbacks = new List<Callback>();
        }
        
        public void AssignContext()
        {
            VerifyReinstallingContext();
            lock (_callbacks)
            {
                var context = Current;
                VerifyContext(context);
                // Replay and the assignment share the lock with Post, so a callback is either in
                // this list or posted to the new context, never lost between them.
                for (int i = 0; i < _callbacks.Count; i++)
                {
                    var callback = _callbacks[i];
                    context.Post(callback.Function, callback.State);
                }
                _context = context;
            }

            // Outside the lock, but _context is already set, so Post no longer adds to the list.
            _callbacks.Clear();
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            // Volatile fast path; the recheck under the lock covers an assignment that lands
            // between this test and taking the lock.
            if (_context != null)
            {
                _context.Post(d, state);
                return;
            }

            lock (_callbacks)
            {
                if (_context != null)
                {
                    _context.Post(d, state);
                    return;
                }
                _callbacks.Add(new Callback
                {
                    Function = d,
                    State = state,
                });
            }
        }

        public override void Send(SendOrPostCallback d, object state) => throw new System.NotSupportedException("sync send method is not supported");

        private void VerifyReinstallingContext()
        {
            if (_context != null)
                throw new System.InvalidOperationException("reisntalling context not allowed");
        }

        private static void VerifyContext(SynchronizationContext context)
        {
            if (context == null)
                throw new System.InvalidOperationException("current thread doesn't have context");
        }
    }
}
