/*
 * Checks the Android HTTP service against a local TestServer. Each test gives the server a handler
 * that records or shapes the reply, builds a service with AndroidHttpServiceBuilder and sends one
 * request. Write is the handlers' shared way to send a UTF-8 text body, optionally labelled with a
 * Content-Encoding, so the client's decoding can be checked. The tests cover default headers, user
 * agent, body and content type, status and reply headers, deflate decoding and the per-request
 * timeout.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Android;
using Telrania.Http.Request;

namespace Android.Tests
{
    public class HttpAndroidTests
    {
        /// <summary>
        /// A null encoding sends the body with no Content-Encoding header.
        /// </summary>
        static async Task Write(HttpListenerContext context, byte[] body, string encoding = null)
        {
            if (encoding != null)
                context.Response.AddHeader("Content-Encoding", encoding);
            context.Response.ContentType = "text/plain; charset=utf-8";
            // HttpListener needs the length fixed before any body bytes are written, so it is set
            // first.
            context.Response.ContentLength64 = body.Length;
            await context.Response.OutputStream.WriteAsync(body);
        }

        [Fact]
        public async Task SendsRequestWithItsHeadersAndBodyAndReadsTheReply()
        {
            // Set on the server's side by the handler before it writes its reply, so it is filled
            // in by the time the awaited response returns.
            string seen = null;
            using var server = new TestServer(async context => {
                var request = context.Request;
                var body = await new StreamReader(request.InputStream).ReadToEndAsync();
                seen = $"{request.HttpMethod} {request.Url.AbsolutePath} {request.ContentType} {request.Headers["X-App"]} {request.UserAgent} {request.Headers["Accept-Encoding"]} {body}";
                context.Response.StatusCode = 201;
                context.Response.AddHeader("X-Reply", "yes");
                await Write(context, Encoding.UTF8.GetBytes("created"));
            });
            using var service = new AndroidHttpServiceBuilder().DefaultHeader("X-App", "slots").UserAgent("agent/1").Build();

            var request = new HttpRequest(HttpMethod.Post, server.Url + "items").WithJsonContent("{\"a\":1}");
            using var response = await service.SendRequestAsync(request, default);

            Assert.Equal(201, response.StatusCode);
            Assert.Equal("created", await response.ReadContentAsStringAsync());
            Assert.True(response.TryGetHeader("X-Reply", out var values));
            Assert.Equal(new[] { "yes" }, values.ToArray());
            // The expected line includes what the client adds on its own: the JSON content type
            // with charset, the builder's default header and user agent, and an Accept-Encoding of
            // gzip,deflate that the request never set.
            Assert.Equal("POST /items application/json;charset=utf-8 slots agent/1 gzip,deflate {\"a\":1}", seen);
        }

        [Fact]
        public async Task DeflateEncodedReplyIsReadDecoded()
        {
            using var server = new TestServer(async context => {
                var compressed = new MemoryStream();
                // leaveOpen is true, so disposing the deflater flushes its final block into
                // compressed without closing it, and ToArray then reads the whole stream.
                using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal, true))
                    deflate.Write(Encoding.UTF8.GetBytes("inflated text"));
                await Write(context, compressed.ToArray(), "deflate");
            });
            using var service = new AndroidHttpServiceBuilder().Build();

            using var response = await service.SendRequestAsync(new HttpRequest(HttpMethod.Get, server.Url), default);

            Assert.Equal("inflated text", await response.ReadContentAsStringAsync());
            // After inflating the body, the response no longer carries Content-Encoding.
            Assert.False(response.TryGetHeader("Content-Encoding", out _));
        }

        [Fact]
        public async Task RequestTimeoutEndsTheCallWithAnInterruptedIOException()
        {
            using var server = new TestServer(async context => {
                // The wait is 2000 ms, ten times the request's 200 ms timeout, so the call ends
                // before any reply.
                await Task.Delay(2000);
                await Write(context, Encoding.UTF8.GetBytes("late"));
            });
            using var service = new AndroidHttpServiceBuilder().Build();

            var request = new HttpRequest(HttpMethod.Get, server.Url) { Timeout = TimeSpan.FromMilliseconds(200) };

            // The timeout surfaces as the Java InterruptedIOException with the message "timeout",
            // not as a .NET exception.
            var e = await Assert.ThrowsAsync<Java.IO.InterruptedIOException>(() => service.SendRequestAsync(request, default));
            Assert.Equal("timeout", e.Message);
        }
    }
}
