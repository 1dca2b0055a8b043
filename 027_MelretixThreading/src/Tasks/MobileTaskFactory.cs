/*
 * Implements IPlatformTaskFactory by calling the matching StartNew overload on whichever
 * TaskFactory the caller supplies. The factory's own defaults for token, creation options and
 * scheduler apply to any argument an overload leaves out. The class holds no state and adds no
 * handling of its own.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    class MobileTaskFactory : IPlatformTaskFactory
    {
        /// <summary>
        /// The new task runs on the supplied factory's scheduler, so Task.Factory and a factory
        /// built with a specific scheduler behave differently here.
        /// </summary>
        public Task StartNew(TaskFactory taskFactory, Action action)
        {
            return taskFactory.StartNew(action);
        }

        public Task StartNew(TaskFactory taskFactory, Action action, CancellationToken cancellationToken)
        {
            return taskFactory.StartNew(action, cancellationToken);
        }

        public Task StartNew(TaskFactory taskFactory, Action action, TaskCreationOptions creationOptions)
        {
            return taskFactory.StartNew(action, creationOptions);
        }

        /// <summary>
        /// Passing every argument overrides all of the factory's defaults for this one task.
        /// </summary>
        public Task StartNew(TaskFactory taskFactory, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return taskFactory.StartNew(action, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// The state object reaches the action as its parameter and is also exposed as the task's
        /// AsyncState.
        /// </summary>
        public Task StartNew(TaskFactory taskFactory, Action<object> action, object state)
        {
            return taskFactory.StartNew(action, state);
        }

        public Task StartNew(TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken)
        {
            return taskFactory.StartNew(action, state, cancellationToken);
        }

        public Task StartNew(TaskFactory taskFactory, Action<object> action, object state, TaskCreationOptions creationOptions)
        {
            return taskFactory.StartNew(action, state, creationOptions);
		}

        public Task StartNew(TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return taskFactory.StartNew(action, state, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// StartNew does not unwrap: a Func returning a Task yields Task&lt;Task&gt;, so await the
        /// result twice or call Unwrap to wait for the inner work.
        /// </summary>
        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> function)
        {
            return taskFactory.StartNew(function);
        }

        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> function, CancellationToken cancellationToken)
        {
            return taskFactory.StartNew(function, cancellationToken);
        }

        /// <summary>
        /// Passing TaskCreationOptions.LongRunning here hints to the default scheduler that it
        /// should use a dedicated thread instead of the thread pool.
        /// </summary>
        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> function, TaskCreationOptions creationOptions)
        {
            return taskFactory.StartNew(function, creationOptions);
        }

        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return taskFactory.StartNew(function, cancellationToken, creationOptions, scheduler);
        }

        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> function, object state)
        {
            return taskFactory.StartNew(function, state);
        }

        /// <summary>
        /// If the token is already cancelled before start, the task ends as Canceled and the
        /// function never runs.
        /// </summary>
        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> function, object state, CancellationToken cancellationToken)
        {
            return taskFactory.StartNew(function, state, cancellationToken);
        }

        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> function, object state, TaskCreationOptions creationOptions)
        {
            return taskFactory.StartNew(function, state, creationOptions);
        }

        /// <summary>
        /// The argument order mirrors TaskFactory.StartNew, with state immediately after the
        /// function.
        /// </summary>
        public Task<TResult> StartNew<TResult>(TaskFactory taskFactory, Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return taskFactory.StartNew(function, state, cancellationToken, creationOptions, scheduler);
        }
    }
}
