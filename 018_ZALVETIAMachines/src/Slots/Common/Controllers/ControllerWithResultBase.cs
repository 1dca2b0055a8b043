using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero;

namespace Slots.Common.Controllers
{
    /// <summary>
    /// A controller that runs one piece of the game's flow (a popup, a bonus screen) to a result: it is
    /// initialized, started, and completes its result; stopping or disposing it before that cancels the result.
    /// </summary>
    public abstract class ControllerWithResultBase<TResult> : IDisposable
    {
        private readonly TaskCompletionSource<TResult> _result =
            new TaskCompletionSource<TResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();

        /// <summary>Completes with the controller's result.</summary>
        public Task<TResult> ResultTask => _result.Task;

        /// <summary>The controller's result, under the name Slot455's bonus controllers read it by.</summary>
        public Task<TResult> Result => _result.Task;

        /// <summary>Cancelled when the controller is disposed: its run's work stops with it.</summary>
        protected CancellationToken DisposeToken => _disposed.Token;

        public bool IsStarted { get; private set; }

        public Task InitializeAsync()
        {
            return OnInitializeAsync();
        }

        public void Start()
        {
            IsStarted = true;
            OnStart();
            OnRun();
        }

        public void Stop()
        {
            OnStop();
            _result.TrySetCanceled();
        }

        public void Dispose()
        {
            OnDispose();
            _disposed.Cancel();
            _result.TrySetCanceled();
        }

        protected abstract Task OnInitializeAsync();

        protected virtual void OnStart()
        {
        }

        /// <summary>The controller's run, once it has started (the form Slot455's bonus controller overrides).</summary>
        protected virtual void OnRun()
        {
        }

        protected abstract void OnStop();

        protected abstract void OnDispose();

        /// <summary>
        /// Lets a child controller go: stopped, its result cancelled, and disposed where asked (the second argument, as
        /// Slot455's bonus controller passes it, is read so); none is nothing.
        /// </summary>
        protected static void RemoveController<T>(ControllerWithResultBase<T> controller, bool dispose)
        {
            if (controller == null)
                return;
            controller.Stop();
            if (dispose)
                controller.Dispose();
        }

        /// <summary>Ends the controller's run with its result (only the first one counts).</summary>
        protected void Complete(TResult result)
        {
            _result.TrySetResult(result);
        }
    }

    /// <summary>A controller whose run has no result but its end.</summary>
    public abstract class ControllerWithResultBase : ControllerWithResultBase<Unit>
    {
    }
}
