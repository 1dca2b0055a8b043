/*
 * Drives SimpleTestServer over real loopback HTTP: each test registers one lambda command, starts
 * the server on a free port, sends a request with Net.Send and stops the server in finally so the
 * port is released even when an assertion fails. The cases cover a plain-text 500 for a throwing
 * command, case-insensitive path matching with query and body, a query parameter without a value,
 * compression chosen from Accept-Encoding, and the exceptions for starting or stopping twice.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using HttpListener;
using HttpListener.Contract.HttpCommands;
using HttpServer.Exceptions;
using HttpServer.HttpCommands;
using HttpMethod = HttpServer.HttpCommands.HttpMethod;
using HttpServer.Response;

namespace HttpServer.Tests
{
    public class SimpleTestServerTests
    {
        private const string Host = "127.0.0.1";

        private static SimpleTestServer Start(int port, HttpCommandHandlerCollection handlers)
        {
            var server = new SimpleTestServer(Host, port, handlers, new HttpListenerDefaultFactory(), new NewtonsoftConverter());
            server.Start();
            return server;
        }

        private static HttpCommandHandlerCollection Handlers(string path, HttpMethod method, Action<ITestContext> action)
        {
            var handlers = new HttpCommandHandlerCollection();
            // A fresh collection per test keeps each server to the single command under test.
            handlers.AddHandler(new HttpCommand(path, method.ToString()), new Handler(action));
            return handlers;
        }

        [Fact]
        public async Task WithoutExceptionHandlerAThrowingCommandGetsPlainText500()
        {
            var port = Net.FreePort();
            var server = Start(port, Handlers("/fail", HttpMethod.GET, c => throw new InvalidOperationException("boom")));
            try
            {
                var response = await Net.Send(port, "GET", "/fail");

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                // No exception handler is given, so the body is this bare text rather than JSON.
                Assert.Equal("Internal server error", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task QueryAndBodyReachTheCommandWhosePathIgnoresCase()
        {
            var port = Net.FreePort();
            var server = Start(port, Handlers("/echo", HttpMethod.POST,
                c => c.SendAsString(c.Query["name"] + ":" + c.GetPayloadAsString(), 201)));
            try
            {
                // An upper-case path against the lower-case registration still reaches the
                // command.
                var response = await Net.Send(port, "POST", "/ECHO?name=reel", body: "spin");

                Assert.Equal(HttpStatusCode.Created, response.StatusCode);
                Assert.Equal("reel:spin", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task AQueryParameterWithoutAValueStillGetsTheRequestAnswered()
        {
            var port = Net.FreePort();
            var server = Start(port, Handlers("/echo", HttpMethod.GET, c => c.SendAsString(c.Query["name"], 200)));
            try
            {
                // flag has no = sign; the ten-second bound makes a hang fail the test instead of
                // blocking it.
                var response = await Net.Send(port, "GET", "/echo?flag&name=reel").WaitAsync(TimeSpan.FromSeconds(10));

                Assert.Equal("reel", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                server.Stop();
            }
        }

        /// <summary>
        /// With both offered gzip wins; deflate alone gives deflate; br alone gets an uncompressed
        /// reply with no Content-Encoding.
        /// </summary>
        [Theory]
        [InlineData("gzip, deflate", "gzip")]
        [InlineData("deflate", "deflate")]
        [InlineData("br", null)]
        public async Task ReplyIsCompressedAsTheClientAccepts(string acceptEncoding, string expectedEncoding)
        {
            var port = Net.FreePort();
            var server = Start(port, Handlers("/data", HttpMethod.GET, c => c.SendAsJson("payload", 200)));
            try
            {
                var response = await Net.Send(port, "GET", "/data", acceptEncoding: acceptEncoding);
                var bytes = await response.Content.ReadAsByteArrayAsync();

                // The test decompresses by hand according to the encoding header it got back.
                Assert.Equal(expectedEncoding, response.Content.Headers.ContentEncoding.SingleOrDefault());
                Stream body = new MemoryStream(bytes);
                if (expectedEncoding == "gzip")
                    body = new GZipStream(body, CompressionMode.Decompress);
                else if (expectedEncoding == "deflate")
                    body = new DeflateStream(body, CompressionMode.Decompress);
                using (var reader = new StreamReader(body))
                    Assert.Equal("\"payload\"", reader.ReadToEnd());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void StartTwiceOrStopWhenStoppedThrows()
        {
            var server = new SimpleTestServer(Host, Net.FreePort(), new HttpCommandHandlerCollection(), new HttpListenerDefaultFactory(), new NewtonsoftConverter());
            // Stopping a server never started throws, as do a second Start and a second Stop;
            // TestPluginServer ignores the same calls.
            Assert.Throws<HttpServerException>(() => server.Stop());

            server.Start();
            Assert.Throws<HttpServerException>(() => server.Start());
            server.Stop();
            Assert.Throws<HttpServerException>(() => server.Stop());
        }
    }
}
