using System;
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

        /// <summary>Completes with the controller's result.</summary>
        public Task<TResult> ResultTask => _result.Task;

        public bool IsStarted { get; private set; }

        public Task InitializeAsync()
        {
            return OnInitializeAsync();
        }

        public void Start()
        {
            IsStarted = true;
            OnStart();
        }

        public void Stop()
        {
            OnStop();
            _result.TrySetCanceled();
        }

        public void Dispose()
        {
            OnDispose();
            _result.TrySetCanceled();
        }

        protected abstract Task OnInitializeAsync();

        protected virtual void OnStart()
        {
        }

        protected abstract void OnStop();

        protected abstract void OnDispose();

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
