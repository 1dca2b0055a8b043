/*
 * Tests that each start a TestServer returning raw HTTP replies, then drive either ItemsApi or the
 * built IHttpService directly. They check the parsed DTOs, the request the server recorded, and
 * how failures surface. An error status becomes ApiResponseException and JSON that fails to parse
 * becomes InvalidApiResponseException. A truncated body or an absent server becomes
 * NoApiResponseException wrapping NoResponseException. The service-level tests also cover timeout
 * versus caller cancellation, headers from the builder and the request, and reading content only
 * once.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Api.Exceptions;
using Telrania.Http.Exceptions;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Telrania.Serialization;

namespace Http.Tests
{
    public class HttpServiceTests
    {
        [Fact]
        public async Task Get_comes_back_as_the_parsed_dto()
        {
            // The base url ends in "/" and the path starts with one, yet the test expects the
            // server to see exactly "/items/7".
            using var server = new TestServer(r => TestServer.Reply(200, "{\"Name\":\"spin\",\"Count\":3}"));
            var api = new ItemsApi(server.Url + "/", ItemsApi.Build());

            var item = await api.GetAsync("/items/7");

            Assert.Equal(("spin", 3), (item.Name, item.Count));
            var request = Assert.Single(server.Requests);
            Assert.Equal(("GET", "/items/7"), (request.Method, request.Path));
        }

        [Fact]
        public async Task Post_sends_the_serialized_dto_and_parses_the_answer()
        {
            // Echo handler: the reply body is the request body, so parsing it gives back the DTO
            // that was posted.
            using var server = new TestServer(r => TestServer.Reply(200, r.Body));
            var api = new ItemsApi(server.Url, ItemsApi.Build());

            var item = await api.PostAsync("items", new ItemDto { Name = "coin", Count = 5 });

            Assert.Equal(("coin", 5), (item.Name, item.Count));
            var request = Assert.Single(server.Requests);
            Assert.Equal("POST", request.Method);
            Assert.Equal("application/json; charset=utf-8", request.Headers["Content-Type"]);
            Assert.Equal("{\"Name\":\"coin\",\"Count\":5}", request.Body);
        }

        [Theory]
        [InlineData(404, "Not Found")]
        [InlineData(503, "ServiceUnavailable")]
        public async Task An_error_status_ends_in_ApiResponseException(int status, string message)
        {
            // Reply always writes "X" as the reason phrase, so the expected messages "Not Found"
            // and "ServiceUnavailable" do not come from the status line.
            using var server = new TestServer(r => TestServer.Reply(status, "{\"Name\":\"x\"}"));
            var api = new ItemsApi(server.Url, ItemsApi.Build());

            var e = await Assert.ThrowsAsync<ApiResponseException>(() => api.GetAsync("items"));

            Assert.Equal(status, e.Response.StatusCode);
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public async Task A_body_that_does_not_parse_ends_in_InvalidApiResponseException()
        {
            // Content-Length matches this cut-off JSON, so the HTTP read succeeds and only parsing
            // fails. The raw text stays on the exception's response.
            using var server = new TestServer(r => TestServer.Reply(200, "{\"Name\":"));
            var api = new ItemsApi(server.Url, ItemsApi.Build());

            var e = await Assert.ThrowsAsync<InvalidApiResponseException>(() => api.GetAsync("items"));

            Assert.IsType<DtoFormatterException>(e.InnerException);
            Assert.Equal("{\"Name\":", ((Telrania.Http.Response.HttpResponseWithStringContent)e.Response).Content);
        }

        [Fact]
        public async Task A_body_cut_short_ends_in_NoApiResponseException()
        {
            // The header promises 100 body bytes, but the server sends fewer and then closes.
            // Reading the content fails after the headers were already received.
            using var server = new TestServer(r =>
                "HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: 100\r\nConnection: close\r\n\r\n{\"Name\"");
            var api = new ItemsApi(server.Url, ItemsApi.Build());

            var e = await Assert.ThrowsAsync<NoApiResponseException>(() => api.GetAsync("items"));

            var noResponse = Assert.IsType<NoResponseException>(e.InnerException);
            Assert.IsType<ResponseContentReadException>(noResponse.InnerException);
            Assert.Contains(server.Url, e.Message);
        }

        [Fact]
        public async Task No_server_ends_in_NoApiResponseException()
        {
            var api = new ItemsApi(TestServer.ClosedPortUrl(), ItemsApi.Build());

            var e = await Assert.ThrowsAsync<NoApiResponseException>(() => api.GetAsync("items"));

            Assert.IsType<NoResponseException>(e.InnerException);
        }

        [Fact]
        public async Task A_request_timeout_is_no_response_but_the_callers_cancellation_is_not()
        {
            var release = new TaskCompletionSource<string>();
            // The handler waits on release, so the server gives no answer until the test completes
            // it.
            using var server = new TestServer(r => release.Task);
            var service = ItemsApi.Build();

            var timedOut = new HttpRequest(HttpMethod.Get, server.Url) { Timeout = TimeSpan.FromMilliseconds(200) };
            // The request's own 200 ms timeout ends in NoResponseException with this message.
            var e = await Assert.ThrowsAsync<NoResponseException>(() => service.GetStringResponseAsync(timedOut, CancellationToken.None));
            Assert.Equal("Http response timeout.", e.Message);

            using var cts = new CancellationTokenSource(200);
            // When the caller's token fires instead, the result is an OperationCanceledException
            // rather than NoResponseException.
            await Assert.ThrowsAnyAsync<OperationCanceledException>(
                () => service.GetStringResponseAsync(new HttpRequest(HttpMethod.Get, server.Url), cts.Token));
            // Completing with null makes the server close both waiting connections without writing
            // a reply.
            release.SetResult(null);
        }

        [Fact]
        public async Task Headers_of_the_builder_and_the_request_reach_the_server()
        {
            using var server = new TestServer(r => TestServer.Reply(200, "{}"));
            // The builder adds User-Agent and X-App to every request.
            var service = ItemsApi.Build(b => b.UserAgent("slots/1.0").DefaultHeader("X-App", "lobby"));
            var request = new HttpRequest(HttpMethod.Put, server.Url)
                .WithTextContent("abc")
                .AddHeader("X-Trace", "a").AddHeader("X-Trace", "b")
                .AddHeader("Content-Encoding", "identity")
                .WithNoCache();

            await service.GetStringResponseAsync(request, CancellationToken.None);

            var received = Assert.Single(server.Requests);
            Assert.Equal("slots/1.0", received.Headers["User-Agent"]);
            Assert.Equal("lobby", received.Headers["X-App"]);
            // The request carried X-Trace twice; it reaches the server as one comma-joined value.
            Assert.Equal("a, b", received.Headers["X-Trace"]);
            Assert.Equal("identity", received.Headers["Content-Encoding"]);
            Assert.Equal("no-cache", received.Headers["Cache-Control"]);
            // WithTextContent is expected to give a text/plain UTF-8 Content-Type.
            Assert.Equal("text/plain; charset=utf-8", received.Headers["Content-Type"]);
        }

        [Fact]
        public async Task A_content_response_is_read_once_and_its_headers_and_charset_are_found_in_any_case()
        {
            // Reply writes the body as UTF-8 bytes while the header declares iso-8859-1. The test
            // checks only the resolved encoding name and that bytes come back, not the decoded
            // text.
            using var server = new TestServer(r => TestServer.Reply(201, "caf\u00e9", "text/plain; charset=iso-8859-1"));
            var service = ItemsApi.Build();

            using var response = await service.SendRequestAsync(new HttpRequest(HttpMethod.Get, server.Url), CancellationToken.None);

            Assert.Equal(201, response.StatusCode);
            // The header is looked up under a name with mixed case.
            Assert.True(response.TryGetHeader("content-TYPE", out var contentType));
            Assert.Equal("text/plain; charset=iso-8859-1", contentType.Single());
            Assert.Equal("iso-8859-1", response.ResolveEncoding().WebName);
            Assert.NotNull(await response.ReadContentAsBytesAsync());
            // The content was already read as bytes, so a second read throws
            // InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => response.ReadContentAsStringAsync());
        }
    }
}
