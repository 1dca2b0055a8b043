/*
 * Covers three helpers. TaskQueuer caps how many jobs run at once and gives a fallback value when
 * a job is cancelled. AsyncOps turns work cut short by cancellation into a cancelled result and
 * lets other failures through. ObjectPool hands back returned objects and disposes the ones it
 * still holds.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils;

namespace Core.Tests
{
    public class CoreUtilsTests
    {
        [Fact]
        public async Task TheTaskQueueRunsNoMoreThanItsDegreeAtOnce()
        {
            // Each job raises running and records the peak, so maxRunning shows the most jobs ever
            // in flight together.
            int running = 0, maxRunning = 0;
            var queuer = new TaskQueuer(2);

            // Five 30 ms jobs at degree 2 should peak at exactly 2; WhenAll keeps input order,
            // giving "0" to "4".
            var results = await Task.WhenAll(Enumerable.Range(0, 5).Select(i => queuer.PerformInQueue<string>(async () =>
            {
                var now = Interlocked.Increment(ref running);
                // The increment is atomic, but updating the maximum is a read then a write, hence
                // the lock.
                lock (queuer) maxRunning = Math.Max(maxRunning, now);
                await Task.Delay(30);
                Interlocked.Decrement(ref running);
                return i.ToString();
            })));
            // A job that throws OperationCanceledException yields the fallback from the third
            // argument instead of an exception.
            var cancelled = await queuer.PerformInQueue<string>(() => throw new OperationCanceledException(), default, "cancelled");

            Assert.Equal(new[] { "0", "1", "2", "3", "4" }, results);
            Assert.Equal(2, maxRunning);
            Assert.Equal("cancelled", cancelled);
        }

        [Fact]
        public async Task AsyncOpsReportCancellationInsteadOfFailures()
        {
            var cts = new CancellationTokenSource();

            var completed = await AsyncOps.Try(async () => 5, cts.Token);
            // The work cancels its own token and then throws; Try reports IsCancelled instead of
            // rethrowing.
            var failedAfterCancel = await AsyncOps.Try<int>(async () =>
            {
                cts.Cancel();
                throw new InvalidOperationException();
            }, cts.Token);
            // The token is already cancelled, so the result is cancelled even though the work
            // would return 7.
            var strict = await AsyncOps.TryStrict(async () => 7, cts.Token);

            Assert.False(completed.IsCancelled);
            Assert.Equal(5, completed.Result);
            Assert.True(failedAfterCancel.IsCancelled);
            Assert.True(strict.IsCancelled);
            // With no cancellation, the failure propagates to the caller.
            await Assert.ThrowsAsync<InvalidOperationException>(() =>
                AsyncOps.Try(() => Task.FromException(new InvalidOperationException()), CancellationToken.None));
        }

        private class Item : IDisposable
        {
            public bool Disposed;
            public void Dispose() => Disposed = true;
        }

        [Fact]
        public void PoolsHandBackReturnedObjectsAndGrowWhenEmpty()
        {
            var pool = new ObjectPool<Item>(() => new Item(), 1);
            var first = pool.TakeOne();
            // The second take must be a new Item from the factory, as the NotSame check below
            // requires.
            var extra = pool.TakeOne();
            pool.Return(first);

            Assert.NotSame(first, extra);
            Assert.Same(first, pool.TakeOne());
            pool.Return(extra);
            pool.Dispose();
            // Dispose disposes items still held by the pool, such as the returned extra, but not
            // first, which is still on loan.
            Assert.True(extra.Disposed);
            Assert.False(first.Disposed);
        }
    }
}
