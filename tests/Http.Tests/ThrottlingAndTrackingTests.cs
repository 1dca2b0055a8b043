/*
 * Tests the throttling and time-tracking decorators. A counting server handler measures how many
 * requests run at once. A never-answering server shows that a caller cancelled while waiting for a
 * slot sends nothing. A recording logger shows that tracking placed before the retries times each
 * attempt and each failure.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Decorators;
using Telrania.Http.Exceptions;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Telrania.Http.Response;

namespace Http.Tests
{
    public class ThrottlingAndTrackingTests
    {
        [Fact]
        public async Task Throttling_lets_no_more_than_the_limit_run_at_once()
        {
            int running = 0, most = 0;
            // The 100 ms delay keeps requests overlapping, so the peak of running counts what the
            // throttle lets through at once.
            using var server = new TestServer(async r =>
            {
                var now = Interlocked.Increment(ref running);
                InterlockedMax(ref most, now);
                await Task.Delay(100);
                Interlocked.Decrement(ref running);
                return TestServer.Reply(200, "{}");
            });
            var service = ItemsApi.Build(b => b.ThrottleRequests(2));

            await Task.WhenAll(Enumerable.Range(0, 6).Select(_ =>
                service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), CancellationToken.None)));

            // Six concurrent requests under a limit of 2 reach a peak of exactly 2.
            Assert.Equal(2, most);
            Assert.Equal(6, server.Requests.Count);
        }

        [Fact]
        public async Task A_caller_cancelled_while_waiting_for_a_slot_sends_nothing()
        {
            var release = new TaskCompletionSource<string>();
            using var server = new TestServer(r => release.Task);
            var service = ItemsApi.Build(b => b.ThrottleRequests(1));
            // This request takes the only slot and holds it, because the server does not answer
            // until release completes.
            var first = service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), CancellationToken.None);
            using var cts = new CancellationTokenSource(200);

            // The second call is still waiting for the slot when its token fires at 200 ms, so it
            // never reaches the server.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), cts.Token));

            release.SetResult(TestServer.Reply(200, "{}"));
            Assert.Equal(200, (await first).StatusCode);
            Assert.Single(server.Requests);
        }

        [Fact]
        public async Task Time_tracking_sits_inside_the_retries_and_times_every_attempt_and_failure()
        {
            var calls = 0;
            using var server = new TestServer(r => Interlocked.Increment(ref calls) == 1 ? TestServer.Reply(500, "") : TestServer.Reply(200, "{}"));
            var logger = new Logger();
            // TrackRequestsTime is added before RetryOn500, and the logger sees both 500 and 200,
            // so tracking wraps each attempt.
            var service = ItemsApi.Build(b => b.TrackRequestsTime(logger).RetryOn500(new ServerErrorsRetryPolicy(1, 1)));

            await service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), CancellationToken.None);
            Assert.Equal(new[] { 500, 200 }, logger.Statuses.ToArray());

            var noServer = new HttpRequest(HttpMethod.Get, TestServer.ClosedPortUrl());
            await Assert.ThrowsAsync<NoResponseException>(() => service.GetStringResponseAsync(noServer, CancellationToken.None));
            // RetryOn500 does not retry exceptions, so the refused connection is logged exactly
            // once.
            Assert.IsType<NoResponseException>(Assert.Single(logger.Failures));
        }

        /// <summary>
        /// Raises target to value unless it is already at least that high. The compare-exchange
        /// repeats whenever another thread changed target between the read and the write.
        /// </summary>
        private static void InterlockedMax(ref int target, int value)
        {
            int seen;
            while ((seen = Volatile.Read(ref target)) < value && Interlocked.CompareExchange(ref target, value, seen) != seen)
            {
            }
        }

        private class Logger : ITimeTrackingLogger
        {
            public readonly ConcurrentQueue<int> Statuses = new ConcurrentQueue<int>();
            public readonly ConcurrentQueue<Exception> Failures = new ConcurrentQueue<Exception>();

            /// <summary>
            /// Only the status code of each timed response is kept.
            /// </summary>
            public void TrackTimeForResponse(long responseTimeMs, HttpResponse response) => Statuses.Enqueue(response.StatusCode);

            public void TrackTimeForException(long responseTimeMs, HttpRequest request, Exception e) => Failures.Enqueue(e);
        }
    }
}
