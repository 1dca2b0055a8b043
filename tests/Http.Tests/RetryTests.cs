/*
 * Tests the retry decorators that the builder adds, and the older retry decorator. A server
 * handler that counts calls decides which attempt fails, and server.Requests counts how many
 * attempts went out. The policies take a retry limit and a baseline delay in milliseconds, which
 * the tests keep at 1 so retries are quick. One test checks the policies' decisions and delays
 * directly, without any requests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Api.Exceptions;
using Telrania.Http.Decorators;
using Telrania.Http.Exceptions;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using ApiRetry = Melretix.Api.Http;

#pragma warning disable CS0618 // the obsolete Melretix.Api.Http retry decorator is still part of the program

namespace Http.Tests
{
    public class RetryTests
    {
        [Fact]
        public async Task Server_errors_are_retried_until_an_answer_comes()
        {
            var calls = 0;
            // Calls 1 and 2 get 503 and call 3 gets 200. A policy allowing 3 retries gets there
            // after 3 requests.
            using var server = new TestServer(r => Interlocked.Increment(ref calls) < 3
                ? TestServer.Reply(503, "")
                : TestServer.Reply(200, "{\"Name\":\"ok\"}"));
            var api = new ItemsApi(server.Url, ItemsApi.Build(b => b.RetryOn500(new ServerErrorsRetryPolicy(3, 1))));

            var item = await api.GetAsync("items");

            Assert.Equal("ok", item.Name);
            Assert.Equal(3, server.Requests.Count);
        }

        [Fact]
        public async Task Server_errors_stop_at_the_attempt_limit_and_client_errors_are_not_retried()
        {
            var status = 500;
            using var server = new TestServer(r => TestServer.Reply(status, ""));
            // With a limit of 2 retries, the first attempt plus 2 retries makes 3 requests, and
            // then the last 500 is thrown.
            var api = new ItemsApi(server.Url, ItemsApi.Build(b => b.RetryOn500(new ServerErrorsRetryPolicy(2, 1))));

            var e = await Assert.ThrowsAsync<ApiResponseException>(() => api.GetAsync("items"));
            Assert.Equal(500, e.Response.StatusCode);
            Assert.Equal(3, server.Requests.Count);

            // 499 is a client error, so it is sent once and the count rises only to 4.
            status = 499;
            await Assert.ThrowsAsync<ApiResponseException>(() => api.GetAsync("items"));
            Assert.Equal(4, server.Requests.Count);
        }

        [Fact]
        public async Task A_retried_request_still_carries_its_content_encoding()
        {
            var calls = 0;
            using var server = new TestServer(r => Interlocked.Increment(ref calls) == 1
                ? TestServer.Reply(503, "")
                : TestServer.Reply(200, "{}"));
            var service = ItemsApi.Build(b => b.RetryOn500(new ServerErrorsRetryPolicy(1, 1)));
            var request = new HttpRequest(HttpMethod.Post, server.Url).WithTextContent("abc").AddHeader("Content-Encoding", "identity");

            await service.GetStringResponseAsync(request, CancellationToken.None);

            // Both the failed attempt and the retry are expected to keep the Content-Encoding
            // header.
            Assert.Equal(new[] { "identity", "identity" }, server.Requests.Select(r => r.Headers.GetValueOrDefault("Content-Encoding")));
        }

        [Fact]
        public async Task A_dropped_connection_is_retried_on_network_errors()
        {
            var calls = 0;
            // The first connection stops mid-headers, so no response exists; the network-error
            // policy retries it once.
            using var server = new TestServer(r => Interlocked.Increment(ref calls) == 1 ? TestServer.CutOff : TestServer.Reply(200, "{\"Count\":1}"));
            var api = new ItemsApi(server.Url, ItemsApi.Build(b => b.RetryOnNetworkErrors(new NoResponseRetryPolicy(1, 1))));

            var item = await api.GetAsync("items");

            Assert.Equal(1, item.Count);
            Assert.Equal(2, server.Requests.Count);
        }

        [Fact]
        public async Task Cancelling_during_the_retry_wait_throws_instead_of_retrying()
        {
            using var server = new TestServer(r => TestServer.Reply(500, ""));
            // A 60-second baseline keeps the decorator waiting, and the token cancels 300 ms into
            // that wait, so no second request is sent.
            var api = new ItemsApi(server.Url, ItemsApi.Build(b => b.RetryOn500(new ServerErrorsRetryPolicy(3, 60000))));
            using var cts = new CancellationTokenSource(300);

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => api.GetAsync("items", cts.Token));

            Assert.Single(server.Requests);
        }

        [Fact]
        public void Retry_policies_double_the_delay_and_retry_only_their_own_failures_below_the_limit()
        {
            var network = new NoResponseRetryPolicy(maxRetryAttemptsCount: 2, delayBaselineMs: 100);
            var server = new ServerErrorsRetryPolicy(maxRetryAttemptsCount: 2, delayBaselineMs: 100);
            var noResponse = new NoResponseException("x", null);

            // The delay doubles with each attempt index: 100·2^0, 100·2^1, 100·2^2.
            Assert.Equal(new[] { 100, 200, 400 }, new[] { network.GetNextRetryDelayMs(0), network.GetNextRetryDelayMs(1), network.GetNextRetryDelayMs(2) });
            // Attempt index 1 is below the limit of 2 and is retried; index 2 is not.
            Assert.True(network.ShouldRetryOnException(noResponse, 1));
            Assert.False(network.ShouldRetryOnException(noResponse, 2));
            Assert.False(network.ShouldRetryOnException(new InvalidOperationException(), 0));
            // The network policy ignores error statuses, and the server-error policy ignores
            // exceptions.
            Assert.False(network.ShouldRetryOnResponse(Response(503), 0));

            // Only statuses from 500 to 599 are retried.
            Assert.Equal(new[] { false, true, true, false }, new[] { 499, 500, 599, 600 }.Select(s => server.ShouldRetryOnResponse(Response(s), 1)));
            Assert.False(server.ShouldRetryOnResponse(Response(500), 2));
            Assert.False(server.ShouldRetryOnException(noResponse, 0));
        }

        [Fact]
        public async Task The_older_api_retry_decorator_retries_missing_answers_up_to_its_policy()
        {
            using var server = new TestServer(r => TestServer.CutOff);
            var request = new HttpRequest(HttpMethod.Get, server.Url);

            // The older decorator with a limit of 2 sends 3 requests; with NoRetryPolicy the next
            // call adds just one.
            var retrying = new ApiRetry.RetryHttpServiceDecorator(ItemsApi.Build(), new ApiRetry.ProgressiveDelayRetryPolicy(2, 1));
            await Assert.ThrowsAsync<NoResponseException>(() => retrying.GetStringResponseAsync(request, CancellationToken.None));
            Assert.Equal(3, server.Requests.Count);

            var once = new ApiRetry.RetryHttpServiceDecorator(ItemsApi.Build(), new ApiRetry.NoRetryPolicy());
            await Assert.ThrowsAsync<NoResponseException>(() => once.GetStringResponseAsync(request, CancellationToken.None));
            Assert.Equal(4, server.Requests.Count);
        }

        private static HttpResponse Response(int status) => new HttpResponseWithStringContent(status, null, null, "");
    }
}
