/*
 * Repeating timer built on a cancellation source: after dueTime the callback runs on the thread
 * pool, then again after each period until Dispose cancels it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EventStreaming.Utils
{
    internal delegate void TimerCallback(object state);

    internal sealed class Timer : CancellationTokenSource
    {
        internal Timer(TimerCallback callback, object state, TimeSpan dueTime, TimeSpan period)
        {
            // Cancelling before dueTime cancels the delay, and OnlyOnRanToCompletion then skips
            // the loop entirely.
            Task.Delay(dueTime, Token).ContinueWith(
                async (t, s) =>
                {
                    var tuple = (Tuple<TimerCallback, object>)s;
                    while (!IsCancellationRequested)
                    {
                        try
                        {
                            tuple.Item1(tuple.Item2);
                        }
                        catch (Exception)
                        {
                            // A failing callback does not end the timer; the next run still happens.
                        }
                        // The period is counted from the end of each callback, so runs never
                        // overlap.
                        await Task.Delay(period);
                    }
                },
                Tuple.Create(callback, state),
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously | TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Cancel(false);
            base.Dispose(disposing);
        }
    }
}
