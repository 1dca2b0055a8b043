using System;
using System.Threading;
using System.Threading.Tasks;
using Evtero.Actions.Interval;

namespace ZALVETIA.Machines.Core.Actions
{
    public class LazyTaskAction : AbstractIntervalAction
    {
        private readonly Func<CancellationToken, Task> _taskFactory;

        private readonly CancellationTokenSource _cts;

        private Task _task;

        public LazyTaskAction(Func<CancellationToken, Task> taskFactory, CancellationToken token)
        {
            _taskFactory = taskFactory;
            _cts = CancellationTokenSource.CreateLinkedTokenSource(token);
            // Starts as a completed task so Update reports finished if the step never launched the
            // job, e.g. when the token was already cancelled at Begin.
            _task = Task.CompletedTask;
        }

        protected override bool Update(float elapsedtime, float lastupdatetime)
        {
            return _task.IsCompleted;
        }

        public override void Begin()
        {
            base.Begin();

            if (!_cts.IsCancellationRequested)
                FireAndForget();
        }

        public override void End()
        {
            // Cancelling the linked source also stops the running job; the outer token is left
            // untouched. A state ends its action again on exit after finishing, so a source
            // already cancelled (and disposed) is not cancelled twice.
            if (!_cts.IsCancellationRequested)
                _cts.Cancel();
            _cts.Dispose();
            base.End();
        }

        private async void FireAndForget()
        {
            try
            {
                // Checked again here because End may cancel between Begin and this call;
                // cancellation then ends quietly without running the factory.
                _cts.Token.ThrowIfCancellationRequested();
                _task = _taskFactory(_cts.Token);
                await _task;
            }
            catch (OperationCanceledException) { }
            catch (Exception) { }
        }
    }
}
