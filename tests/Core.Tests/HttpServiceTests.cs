/*
 * Tests HttpService against a local TestServer, covering throttled and unthrottled concurrency,
 * where request data is placed, error responses with their headers, a disposed service, and query
 * parsing. Each service gets a fresh HttpClient from a factory, a throttler and a header provider.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Http;
using Microsoft.AspNetCore.Http;
using HttpMethod = Core.Http.HttpMethod;

namespace Core.Tests
{
    public class HttpServiceTests
    {
        private class HeadersProvider : IHttpResponseHeadersProvider
        {
            /// <summary>
            /// Returns only message.Headers, not content headers. Retry-After is a response header,
            /// so it still comes through.
            /// </summary>
            public IEnumerable<KeyValuePair<string, IEnumerable<string>>> GetHeaders(HttpResponseMessage message) => message.Headers;
        }

        private static HttpService Service(HttpThrottler throttler) =>
            new HttpService(() => new HttpClient(), throttler, new HeadersProvider());

        [Fact]
        public async Task TheThrottlerSpacesRequests()
        {
            int running = 0, maxRunning = 0;
            await using var server = await TestServer.Start(async c =>
            {
                var now = Interlocked.Increment(ref running);
                // The lock makes the read-compare-write of maxRunning atomic across concurrent
                // handlers.
                lock (this) maxRunning = Math.Max(maxRunning, now);
                await Task.Delay(100);
                Interlocked.Decrement(ref running);
                await c.Response.WriteAsync("ok");
            });
            var throttler = new HttpThrottler(enabled: true, maxCount: 1);
            var service = Service(throttler);

            // Three requests start together. With maxCount 1 and a 100 ms handler, the peak seen
            // by the server must stay at 1.
            var responses = await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => service.GetStringResponse(HttpMethod.Get, server.Url)));

            Assert.All(responses, r => Assert.Equal("ok", r.GetResult()));
            Assert.Equal(1, maxRunning);
            // The on-air count must fall back to zero once all requests finish.
            Assert.Equal(0, throttler.RequestsOnAir);
        }

        [Fact]
        public async Task WithoutThrottlingRequestsRunTogether()
        {
            int running = 0, maxRunning = 0;
            await using var server = await TestServer.Start(async c =>
            {
                var now = Interlocked.Increment(ref running);
                lock (this) maxRunning = Math.Max(maxRunning, now);
                await Task.Delay(200);
                Interlocked.Decrement(ref running);
            });

            // Each request uses its own service and the handler holds for 200 ms, so the requests
            // overlap on the server.
            await Task.WhenAll(Enumerable.Range(0, 3).Select(_ => Service(HttpThrottler.NullThrottler).GetStringResponse(HttpMethod.Get, server.Url)));

            Assert.True(maxRunning > 1);
        }

        [Fact]
        public async Task FormDataGoesInTheBodyAndQueryDataInTheAddress()
        {
            var seen = new List<string>();
            await using var server = await TestServer.Start(async c =>
            {
                seen.Add(c.Request.Method + " " + c.Request.QueryString + " " + c.Request.ContentType + " " + await new StreamReader(c.Request.Body).ReadToEndAsync());
            });
            var service = Service(HttpThrottler.NullThrottler);
            var data = new Dictionary<string, string> { { "name", "a b" } };

            await service.GetStringResponse(HttpMethod.Post, server.Url, data);
            await service.GetStringResponse(HttpMethod.Get, server.Url, data, RequestPlacement.QueryString);

            // With no placement given, POST data goes into a form-encoded body, where the space
            // becomes '+'. The query string is empty, hence the double space.
            Assert.Equal("POST  application/x-www-form-urlencoded name=a+b", seen[0]);
            // QueryString placement puts the data in the address with the space as %20. There is
            // no content type or body, so the text ends with two spaces.
            Assert.Equal("GET ?name=a%20b  ", seen[1]);
        }

        [Fact]
        public async Task AnErrorStatusComesBackInTheResponse()
        {
            await using var server = await TestServer.Start(async c =>
            {
                c.Response.StatusCode = 503;
                c.Response.Headers["Retry-After"] = "5";
                await c.Response.WriteAsync("busy");
            });

            var response = await Service(HttpThrottler.NullThrottler).GetStringResponse(HttpMethod.Get, server.Url);

            Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
            // The error is carried in the response instead of being thrown. It surfaces only when
            // GetResult is called.
            Assert.IsType<HttpRequestException>(response.Exception);
            // The header is looked up in lower case, so the collection is expected to match names
            // without regard to case.
            Assert.Equal("5", response.Headers["retry-after"].Single());
            Assert.Throws<HttpRequestException>(() => response.GetResult());
        }

        [Fact]
        public async Task ADisposedServiceSendsNothing()
        {
            var hits = 0;
            await using var server = await TestServer.Start(async c => Interlocked.Increment(ref hits));
            var service = Service(HttpThrottler.NullThrottler);
            service.Dispose();

            var response = await service.GetStringResponse(HttpMethod.Get, server.Url);

            // After Dispose, the call returns an empty response with no result and no error, and
            // no request reaches the server.
            Assert.Null(response.Result);
            Assert.Null(response.Exception);
            Assert.Equal(0, hits);
        }

        [Fact]
        public void AQueryValueKeepsTheEqualsSignsThatPadItsEnd()
        {
            // The token ends in '==' padding. Splitting each pair at its first '=' keeps that
            // padding in the value.
            var query = UriUtil.ParseQueryString("app://open?token=YWJjZA==&page=2");

            Assert.Equal("YWJjZA==", query["token"]);
            Assert.Equal("2", query["page"]);
        }
    }
}
