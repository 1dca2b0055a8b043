/*
 * Turns events and callbacks into tasks, starts work on a scheduler, chains task factories and
 * builds finished, faulted or cancelled tasks. The event adapters share one pattern: a handler
 * that refers to itself is subscribed, then the token is registered, and whichever fires first
 * settles the TaskCompletionSource through a Try method, so the later attempt is ignored. They
 * differ in what cancellation produces: FromEvent cancels the task, FromEventSafe completes it
 * normally, and OperationResultFromEvent completes it with OperationResult.Cancelled or a
 * parameterless OperationResult<T>.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Utils
{
    public static class TaskUtils
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(TaskUtils));
        
        /// <summary>
        /// Already completed with a null result; the FromEventSafe overloads use it as their result
        /// and the handler's return value.
        /// </summary>
        public static readonly Task<object?> CompletedTask = Task.FromResult(default(object));
        /// <summary>
        /// Mutable and static, so changing it redirects every later Run call; RunLong ignores it
        /// and uses TaskScheduler.Default.
        /// </summary>
        public static TaskScheduler DefaultScheduler = TaskScheduler.Default;

        public static Task FromException(Exception exception)
        {
            var taskCompletionSource = new TaskCompletionSource<object?>();
            taskCompletionSource.SetException(exception);
            return taskCompletionSource.Task;
        }

        /// <summary>
        /// The source is cancelled only when the task runs to completion; if the task faults or is
        /// cancelled, the source stays uncancelled.
        /// </summary>
        public static CancellationTokenSource CancelOnTaskCompletedSource(Task task)
        {
            var cancellationTokenSource = new CancellationTokenSource();
            task.ContinueWith(_ => cancellationTokenSource.Cancel(), TaskContinuationOptions.OnlyOnRanToCompletion);
            return cancellationTokenSource;
        }

        /// <summary>
        /// The handler is first assigned null! so the lambda can capture its own variable and pass
        /// itself to unSubscribe.
        /// </summary>
        public static Task FromEvent(Action<Action> subscribe, Action<Action> unSubscribe, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<object?>();
            // A default registration lets the handler call Dispose even if the event fires during
            // subscribe, before Register has returned the real one; disposing a default
            // registration does nothing.
            var registration = new CancellationTokenRegistration();
            Action action = null!;
            action = () =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(null);
            };
            // Subscribing before registering matters because Register runs the callback inline on
            // a token that is already cancelled, and by then there is a handler to detach.
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                // TrySetCanceled fails when the event already settled the task, and in that case
                // the handler has already unsubscribed itself, so it is not detached twice.
                if(taskSource.TrySetCanceled())
                    unSubscribe(action);
            });
            return taskSource.Task;
        }
        
        public static Task<T> FromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unSubscribe, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<T>();
            var registration = new CancellationTokenRegistration();
            Action<T> action = null!;
            action = result =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(result);
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetCanceled())
                    unSubscribe(action);
            });
            return taskSource.Task;
        }
        
        /// <summary>
        /// The event's OperationResult&lt;T&gt; becomes the task result unchanged; on cancellation
        /// the task is cancelled, not given a result.
        /// </summary>
        public static Task<OperationResult<T>> FromEvent<T>(Action<Action<OperationResult<T>>> subscribe, Action<Action<OperationResult<T>>> unSubscribe, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<OperationResult<T>>();
            var registration = new CancellationTokenRegistration();
            Action<OperationResult<T>> action = null!;
            action = result =>
            {
                registration.Dispose();                
                unSubscribe(action);
                taskSource.TrySetResult(result);
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetCanceled())
                    unSubscribe(action);
            });
            return taskSource.Task;
        }

        /// <summary>
        /// Cancellation completes the task successfully, so awaiting it never throws for the token,
        /// and the task alone does not show whether the event fired.
        /// </summary>
        public static Task FromEventSafe(Action<Action> subscribe, Action<Action> unSubscribe, CancellationToken cancellationToken)
        {
            var taskSource = new TaskCompletionSource<object?>();
            var registration = new CancellationTokenRegistration();
            Action action = null!;
            action = () =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(null);
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetResult(null))
                    unSubscribe(action);
            });
            return taskSource.Task;
        }
        
        /// <summary>
        /// The handler returns CompletedTask, so an event source that awaits its handlers continues
        /// at once; both the event path and the cancellation path set CompletedTask as the result.
        /// </summary>
        public static Task<Task> FromEventSafe(Action<Func<Task>> subscribe, Action<Func<Task>> unSubscribe, CancellationToken cancellationToken)
        {
            var taskSource = new TaskCompletionSource<Task>();
            var registration = new CancellationTokenRegistration();
            Func<Task> action = null!;
            action = () =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(CompletedTask);
                return CompletedTask;
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetResult(CompletedTask))
                    unSubscribe(action);
            });
            return taskSource.Task;
        }
        
        /// <summary>
        /// The task is never cancelled or faulted by this code: the event gives
        /// OperationResult.Completed and the token gives OperationResult.Cancelled.
        /// </summary>
        public static Task<IOperationResult> OperationResultFromEvent(Action<Action> subscribe, Action<Action> unSubscribe, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<IOperationResult>();
            var registration = new CancellationTokenRegistration();
            Action action = null!;
            action = () =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(OperationResult.Completed);
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetResult(OperationResult.Cancelled))
                    unSubscribe(action);
            });
            return taskSource.Task;
        }

        /// <summary>
        /// The event's value is wrapped in a new OperationResult&lt;T&gt;; cancellation yields one
        /// built with the parameterless constructor.
        /// </summary>
        public static Task<OperationResult<T>> OperationResultFromEvent<T>(Action<Action<T>> subscribe, Action<Action<T>> unSubscribe, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<OperationResult<T>>();
            var registration = new CancellationTokenRegistration();
            Action<T> action = null!;
            action = result =>
            {
                registration.Dispose();
                unSubscribe(action);
                taskSource.TrySetResult(new OperationResult<T>(result));
            };
            subscribe(action);
            registration = cancellationToken.Register(() =>
            {
                if(taskSource.TrySetResult(new OperationResult<T>()))
                    unSubscribe(action);
            });
            return taskSource.Task;
        }

        /// <summary>
        /// The token is registered before action runs, so a token that is already cancelled cancels
        /// the task first and a later callback's TrySetResult is ignored. The registration is
        /// disposed only when the callback is invoked.
        /// </summary>
        public static Task FromCallback(Action<Action> action, CancellationToken cancellationToken = default)
        {
            var taskSource = new TaskCompletionSource<object?>();
            var registration = cancellationToken.Register(() => taskSource.TrySetCanceled());
            action(() =>
            {
                taskSource.TrySetResult(null);
                registration.Dispose();
            });
            return taskSource.Task;
        }

        /// <summary>
        /// Returns a task that is already cancelled; the non-generic overload below reuses it with
        /// object as the result type.
        /// </summary>
        public static Task<T> CancelledTask<T>()
        {
            var taskCompletionSource = new TaskCompletionSource<T>();
            taskCompletionSource.SetCanceled();
            return taskCompletionSource.Task;
        }

        public static Task CancelledTask() => CancelledTask<object>();

        /// <summary>
        /// StartNew with an async delegate gives a task of a task; Unwrap returns one that finishes
        /// when the inner task does. If closeToken is cancelled before the delegate starts, func
        /// never runs and the task is cancelled.
        /// </summary>
        public static Task<T> Run<T>(Func<Task<T?>> func, CancellationToken closeToken = default)
        {
            return Task
                .Factory
                .StartNew(
                    func,
                    closeToken,
                    TaskCreationOptions.None,
                    DefaultScheduler)
                .Unwrap();
        }

        public static Task Run(Func<Task> func, CancellationToken closeToken = default)
        {
            return Task
                .Factory
                .StartNew(
                    func,
                    closeToken,
                    TaskCreationOptions.None,
                    DefaultScheduler)
                .Unwrap();
        }

        /// <summary>
        /// No Unwrap here, because the delegate returns no task to wait for.
        /// </summary>
        public static Task Run(Action action, CancellationToken closeToken = default)
        {
            return Task
                .Factory
                .StartNew(
                    action,
                    closeToken,
                    TaskCreationOptions.None,
                    DefaultScheduler);
        }
        
        public static Task<T?> Run<T>(Func<T?> action, CancellationToken closeToken = default)
        {
            return Task
                .Factory
                .StartNew(
                    action,
                    closeToken,
                    TaskCreationOptions.None,
                    DefaultScheduler);
        }
        
        /// <summary>
        /// LongRunning asks the default scheduler for a dedicated thread rather than a pool thread,
        /// and DenyChildAttach stops tasks started inside from attaching as children.
        /// </summary>
        public static Task RunLong(Action action, CancellationToken closeToken = default)
        {
            return Task
                .Factory
                .StartNew(action, closeToken, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        
        public static Task<T?> RunLong<T>(Func<T?> action, CancellationToken closeToken = default)
        {
            return Task.Factory.StartNew(action, closeToken, TaskCreationOptions.DenyChildAttach | TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
        
        public static Task RunSequentially(Func<Task> taskOne, Func<Task> taskTwo)
        {
            // ContinueWith runs the next step whatever the previous outcome, and the returned task
            // also waits for the task that taskTwo returns.
            return taskOne().ContinueWith(_ => taskTwo()).Unwrap();
        }

        /// <summary>
        /// Each factory is called only after the task returned by the previous one has finished,
        /// whether it succeeded, faulted or was cancelled, so earlier faults do not stop later
        /// steps. The returned task reflects the last step. If taskOne throws before returning a
        /// task, the exception escapes this method.
        /// </summary>
        public static Task RunSequentially(Func<Task> taskOne, Func<Task> taskTwo, Func<Task> taskThree)
        {
            return taskOne().ContinueWith(_ => taskTwo()).Unwrap().ContinueWith(_ => taskThree()).Unwrap();
        }

        public static Task RunSequentially(Func<Task> taskOne, Func<Task> taskTwo, Func<Task> taskThree, Func<Task> taskFour)
        {
            return taskOne().ContinueWith(_ => taskTwo()).Unwrap().ContinueWith(_ => taskThree()).Unwrap().ContinueWith(_ => taskFour()).Unwrap();
        }

        public static Task InterruptIfCanceled(CancellationToken cancellationToken)
        {
            return CompletedTask.DontReturnIfCancelled(cancellationToken);
        }

        public static Task Interrupt()
        {
            return ((Task) CompletedTask).DontReturnIf(() => true);
        }
        
        /// <summary>
        /// The task is cancelled when the token is cancelled, and otherwise never completes. If the
        /// token is already cancelled, Register runs the callback inline and the task is cancelled
        /// before it is returned.
        /// </summary>
        public static Task FromCancellationToken(CancellationToken cancellationToken, Task? taskToDiscard = null)
        {
            var taskCompletionSource = new TaskCompletionSource<object?>();
            var registration = cancellationToken.Register(
                () =>
                {
                    taskCompletionSource.SetCanceled();
                });
            
            // After cancellation, the registration is disposed and a fault-only continuation reads
            // taskToDiscard's Exception, which marks the fault as observed so it is not reported
            // as unobserved.
            taskCompletionSource.Task.ContinueWith(task =>
            {
                registration.Dispose();
                
                if (taskToDiscard != null)
                {
                    taskToDiscard.ContinueWith(t => t.Exception, TaskContinuationOptions.OnlyOnFaulted);
                }
            });
            return taskCompletionSource.Task;
        }
    }
}
