/*
 * Implements IPlatformTaskFactory without starting tasks through a TaskFactory or scheduler. Every
 * overload adds default arguments and calls the next longer form. Each chain ends in one of two
 * core methods: the void core for actions, or the generic core for functions. Each core yields
 * once, checks the cancellation token, and then runs the delegate on whatever context the yield
 * resumes on. Overloads without a TaskFactory parameter are public extras beyond the interface.
 * They pass a null factory into the same cores.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

#pragma warning disable RCS1046 // Asynchronous method name should end with 'Async'.

namespace Melretix.Threading.Tasks
{
    internal class WebTaskFactory : IPlatformTaskFactory
    {
        private static TaskCreationOptions _supportedTaskCreationOptions = TaskCreationOptions.DenyChildAttach;

        /// <summary>
        /// Defaults filled along these chains are CancellationToken.None, TaskCreationOptions.None
        /// and a null scheduler.
        /// </summary>
        public async Task StartNew(Action action) => await StartNew(action, CancellationToken.None);
        public async Task StartNew(Action action, CancellationToken cancellationToken) => await StartNew(action, cancellationToken, TaskCreationOptions.None, default);
        public async Task StartNew(Action action, TaskCreationOptions creationOptions) => await StartNew(action, CancellationToken.None, creationOptions, default);
        /// <summary>
        /// The wrapper lambda discards the state argument, and the state passed along is null, so
        /// parameterless actions reuse the state-taking core.
        /// </summary>
        public async Task StartNew(Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(_ => action(), default, cancellationToken, creationOptions, scheduler);
        /// <summary>
        /// Trace: StartNew(factory, () =&gt; Work()) goes from here to the next overload, then to
        /// the four-option one below, then to the core with null state, None options and a null
        /// scheduler.
        /// </summary>
        public async Task StartNew(TaskFactory _, Action action) => await StartNew(_, action, CancellationToken.None);
        public async Task StartNew(TaskFactory _, Action action, CancellationToken cancellationToken) => await StartNew(_, action, cancellationToken, TaskCreationOptions.None, default);
        public async Task StartNew(TaskFactory _, Action action, TaskCreationOptions creationOptions) => await StartNew(_, action, CancellationToken.None, creationOptions, default);
        public async Task StartNew(TaskFactory _, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(_, o => action(), default, cancellationToken, creationOptions, scheduler);

        public async Task StartNew(Action<object> action, object state) => await StartNew(action, state, CancellationToken.None);
        public async Task StartNew(Action<object> action, object state, CancellationToken cancellationToken) => await StartNew(action, state, cancellationToken, TaskCreationOptions.None, default);
        public async Task StartNew(Action<object> action, object state, TaskCreationOptions creationOptions) => await StartNew(action, state, CancellationToken.None, creationOptions, default);
        /// <summary>
        /// Supplies a null TaskFactory; the core never reads that parameter, so callers with and
        /// without a factory behave the same.
        /// </summary>
        public async Task StartNew(Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(default(TaskFactory), action, state, cancellationToken, creationOptions, scheduler);
        public async Task StartNew(TaskFactory _, Action<object> action, object state) => await StartNew(_, action, state, CancellationToken.None);
        public async Task StartNew(TaskFactory _, Action<object> action, object state, CancellationToken cancellationToken) => await StartNew(_, action, state, cancellationToken, TaskCreationOptions.None, default);
        public async Task StartNew(TaskFactory _, Action<object> action, object state, TaskCreationOptions creationOptions) => await StartNew(_, action, state, CancellationToken.None, creationOptions, default);

        /// <summary>
        /// Core for all void overloads; the TaskFactory, scheduler and creationOptions do not
        /// change where or how the action runs.
        /// </summary>
        public async Task StartNew(TaskFactory _, Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            CheckSupportedTaskCreationOptions(creationOptions);

            // Because the method is async, this exception is stored in the returned Task and
            // surfaces on await, not at the call.
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            
            // Yielding makes StartNew return an incomplete Task before the action runs. The rest
            // resumes on the current SynchronizationContext if there is one, otherwise on the
            // current TaskScheduler, not on the scheduler argument.
            await Task.Yield();
                
            // The token is checked once, after the yield. If it is already cancelled, the Task
            // ends Canceled and the action never runs. Cancelling after this point has no effect
            // here.
            cancellationToken.ThrowIfCancellationRequested();

            // Any exception from the action faults the returned Task.
            action(state);
        }
        
        private static void CheckSupportedTaskCreationOptions(TaskCreationOptions creationOptions)
        {
        }

        #region StartNew with Func

        public async Task<TResult> StartNew<TResult>(Func<TResult> function) => await StartNew(function, CancellationToken.None);

        public async Task<TResult> StartNew<TResult>(Func<TResult> function, CancellationToken cancellationToken) => await StartNew(function, cancellationToken, TaskCreationOptions.None, default);

        public async Task<TResult> StartNew<TResult>(Func<TResult> function, TaskCreationOptions creationOptions) => await StartNew(function, CancellationToken.None, creationOptions, default);

        /// <summary>
        /// The lambda's return value makes overload resolution pick the generic Func core, not the
        /// void one, so the result flows back.
        /// </summary>
        public async Task<TResult> StartNew<TResult>(Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(_ => function(), default, cancellationToken, creationOptions, scheduler);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<TResult> function) => await StartNew(_, function, CancellationToken.None);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<TResult> function, CancellationToken cancellationToken) => await StartNew(_, function, cancellationToken, TaskCreationOptions.None, default);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<TResult> function, TaskCreationOptions creationOptions) => await StartNew(_, function, CancellationToken.None, creationOptions, default);

        /// <summary>
        /// Same wrapping with a factory: state is ignored and null is passed, landing in the
        /// generic core below.
        /// </summary>
        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(_, o => function(), default, cancellationToken, creationOptions, scheduler);

        #endregion StartNew with Func

        #region StartNew Func with state

        public async Task<TResult> StartNew<TResult>(Func<object, TResult> function, object state) => await StartNew(function, state, CancellationToken.None);

        public async Task<TResult> StartNew<TResult>(Func<object, TResult> function, object state, CancellationToken cancellationToken) => await StartNew(function, state, cancellationToken, TaskCreationOptions.None, default);

        public async Task<TResult> StartNew<TResult>(Func<object, TResult> function, object state, TaskCreationOptions creationOptions) => await StartNew(function, state, CancellationToken.None, creationOptions, default);

        /// <summary>
        /// A null TaskFactory is supplied, as in the action chain.
        /// </summary>
        public async Task<TResult> StartNew<TResult>(Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler) => await StartNew(default(TaskFactory), function, state, cancellationToken, creationOptions, scheduler);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<object, TResult> function, object state) => await StartNew(_, function, state, CancellationToken.None);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<object, TResult> function, object state, CancellationToken cancellationToken) => await StartNew(_, function, state, cancellationToken, TaskCreationOptions.None, default);

        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<object, TResult> function, object state, TaskCreationOptions creationOptions) => await StartNew(_, function, state, CancellationToken.None, creationOptions, default);

        /// <summary>
        /// Generic core with the same order as the void core: null check stored in the Task, yield,
        /// one cancellation check, then run.
        /// </summary>
        public async Task<TResult> StartNew<TResult>(TaskFactory _, Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            CheckSupportedTaskCreationOptions(creationOptions);

            if (function == null)
            {
                throw new ArgumentNullException(nameof(function));
            }
            
            await Task.Yield();
            
            cancellationToken.ThrowIfCancellationRequested();

            // The function's result, or its exception, completes the returned Task<TResult>.
            return function(state);
        }

        #endregion StartNew Func with state
    }
}
