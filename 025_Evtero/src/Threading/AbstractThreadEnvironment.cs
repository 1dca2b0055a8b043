/*
 * Binds an environment to the thread that builds it, capturing that thread's
 * SynchronizationContext, a TaskScheduler over it when one exists, and its managed thread id.
 * Subclasses choose when to run inline; the Do helpers either Send, blocking until the context
 * runs the action, or Post, queuing it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Threading;

namespace Evtero.Threading
{
    public abstract class AbstractThreadEnvironment : IThreadEnvironment, IMarshaller
    {
        protected int ThreadId;
        private SynchronizationContext _context;
        private TaskScheduler _taskScheduler;

        protected AbstractThreadEnvironment() => AssignThread();

        /// <summary>
        /// Can be called again to rebind to the calling thread; the Do helpers need a non-null
        /// context captured here.
        /// </summary>
        public void AssignThread()
        {
            _context = SynchronizationContext.Current;
            if (_context != null)
                _taskScheduler = TaskScheduler.FromCurrentSynchronizationContext();
            ThreadId = Environment.CurrentManagedThreadId;
        }

        public int ManagedThreadId => ThreadId;
        
        public SynchronizationContext SynchronizationContext => _context;

        public TaskScheduler TaskScheduler => _taskScheduler;

        public abstract void Marshal(System.Action action);

        public abstract void Marshal<T>(System.Action<T> action, T state);

        public abstract void MarshalAsync(System.Action action);

        public abstract void MarshalAsync<T>(System.Action<T> action, T state);

        protected void DoMarshal(System.Action action) => _context.Send(o => action(), null);

        protected void DoMarshal<T>(System.Action<T> action, T state) => _context.Send(s => action((T)s), state);
        
        protected void DoMarshalAsync(System.Action action) => _context.Post(o => action(), null);

        protected void DoMarshalAsync<T>(System.Action<T> action, T state) => _context.Post(s => action((T)s), state);
    }
}
