/*
 * Adds StartNewSafe extension methods to TaskFactory, each of which passes its arguments unchanged
 * to one shared MobileTaskFactory, which in turn calls the factory's own StartNew. A call such as
 * Task.Factory.StartNewSafe(work) therefore starts work exactly as Task.Factory.StartNew(work)
 * would. Exceptions and cancellation surface through the returned task.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Melretix.Threading.Tasks
{
    public static class PlatformTaskFactory
    {
        /// <summary>
        /// This instance is created once during type initialization and shared by every call; it
        /// keeps no state, so concurrent use needs no locking.
        /// </summary>
        private static readonly IPlatformTaskFactory PlatformTaskFactoryImpl = new MobileTaskFactory();

        /// <summary>
        /// Because this is an extension method, taskFactory may be any TaskFactory, and its
        /// defaults apply to any argument not passed.
        /// </summary>
        public static Task StartNewSafe(this TaskFactory taskFactory, Action action)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action);
        }

        public static Task StartNewSafe(this TaskFactory taskFactory, Action action, CancellationToken cancellationToken)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, cancellationToken);
        }

        public static Task StartNewSafe(this TaskFactory taskFactory, Action action, TaskCreationOptions creationOptions)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, creationOptions);
        }

        /// <summary>
        /// Supplying the scheduler lets one call target, for example, TaskScheduler.Default even
        /// through a factory configured with another scheduler.
        /// </summary>
        public static Task StartNewSafe(this TaskFactory taskFactory, Action action, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// Overload resolution picks these state overloads when an Action&lt;object&gt; and a state
        /// argument are given, and the state is handed through untouched.
        /// </summary>
        public static Task StartNewSafe(this TaskFactory taskFactory, Action<object> action, object state)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, state);
        }

        public static Task StartNewSafe(this TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, state, cancellationToken);
        }

        public static Task StartNewSafe(this TaskFactory taskFactory, Action<object> action, object state, TaskCreationOptions creationOptions)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, state, creationOptions);
        }

        public static Task StartNewSafe(this TaskFactory taskFactory, Action<object> action, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, action, state, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// The generic overloads return Task&lt;TResult&gt;, with TResult inferred from the
        /// delegate; for example, a lambda returning int gives Task&lt;int&gt;.
        /// </summary>
        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<TResult> function)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function);
        }

        /// <summary>
        /// If the token is cancelled before start, the function never runs and the task ends as
        /// Canceled.
        /// </summary>
        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<TResult> function, CancellationToken cancellationToken)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, cancellationToken);
        }

        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<TResult> function, TaskCreationOptions creationOptions)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, creationOptions);
        }

        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<TResult> function, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, cancellationToken, creationOptions, scheduler);
        }

        /// <summary>
        /// The state object is both the function's argument and the resulting task's AsyncState.
        /// </summary>
        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<object, TResult> function, object state)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, state);
        }

        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<object, TResult> function, object state, CancellationToken cancellationToken)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, state, cancellationToken);
        }

        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<object, TResult> function, object state, TaskCreationOptions creationOptions)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, state, creationOptions);
        }

        /// <summary>
        /// This is the fullest overload; every other StartNewSafe behaves like this one, with the
        /// omitted arguments taken from the factory's defaults.
        /// </summary>
        public static Task<TResult> StartNewSafe<TResult>(this TaskFactory taskFactory, Func<object, TResult> function, object state, CancellationToken cancellationToken, TaskCreationOptions creationOptions, TaskScheduler scheduler)
        {
            return PlatformTaskFactoryImpl.StartNew(taskFactory, function, state, cancellationToken, creationOptions, scheduler);
        }
    }
}
