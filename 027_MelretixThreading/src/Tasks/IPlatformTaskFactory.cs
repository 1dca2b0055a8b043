/*
 * Mirrors the StartNew overloads of TaskFactory so each platform decides how work is started. Each
 * overload takes the TaskFactory as its first argument. The overloads cover four groups: void
 * actions, actions with a state object, functions, and functions with state. Each group has a
 * short form, a form with a cancellation token, a form with creation options, and a form with
 * token, options and scheduler together. WebTaskFactory, the implementation shown, never reads the
 * factory or scheduler and runs the delegate after an asynchronous yield.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    public interface IPlatformTaskFactory
    {
        /// <summary>
        /// The taskFactory argument takes the place of the receiver, so a call written
        /// factory.StartNew(action) becomes platform.StartNew(factory, action).
        /// </summary>
        Task StartNew(TaskFactory taskFactory, Action action);

        Task StartNew(TaskFactory taskFactory, Action action, CancellationToken cancellationToken);

        Task StartNew(TaskFactory taskFactory, Action action, TaskCreationOptions creationOptions);

        Task StartNew(TaskFactory taskFactory, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler taskScheduler);

        Task StartNew(TaskFactory taskFactory, Action<object> action, object state);

        Task StartNew(TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken);

        Task StartNew(TaskFactory taskFactory, Action<object> action, object state, TaskCreationOptions creationOptions);

        /// <summary>
        /// Fullest action form; the shorter action overloads carry the same parameters minus the
        /// ones they leave out.
        /// </summary>
        Task StartNew(TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler taskScheduler);

        #region StartNew with Func

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> func);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> func, CancellationToken cancellationToken);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> func, TaskCreationOptions creationOptions);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> func, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler taskScheduler);

        #endregion StartNew with Func

        #region StartNew with state parameter

        /// <summary>
        /// The state object is passed to func when it runs, matching TaskFactory's state overloads.
        /// </summary>
        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> func, object state);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> func, object state, CancellationToken cancellationToken);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> func, object state, TaskCreationOptions creationOptions);

        Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> func, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler taskScheduler);

        #endregion StartNew with state parameter
    }
}
