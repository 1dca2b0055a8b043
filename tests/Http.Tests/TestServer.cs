/*
 * A loopback HTTP/1.1 server for the tests. It accepts connections in a background loop and reads
 * one request from each. It records the request in Requests before calling the handler, then
 * writes the handler's raw reply text and closes the connection. Helpers build replies with the
 * right Content-Length, a reply cut off inside its headers, and a url that no server listens on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Http.Tests
{
    /// <summary>A request as the test server read it off the socket.</summary>
    public class ReceivedRequest
    {
        public string Method;
        public string Path;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public string Body;
    }

    /// <summary>
    /// The tests' own HTTP/1.1 server on 127.0.0.1 and a free port: one request a connection, the
    /// raw reply from the handler; a null reply closes the connection without an answer.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port; Url reads back the port that was given.
        /// </summary>
        private readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly Func<ReceivedRequest, Task<string>> _handler;

        public readonly ConcurrentQueue<ReceivedRequest> Requests = new ConcurrentQueue<ReceivedRequest>();

        public TestServer(Func<ReceivedRequest, Task<string>> handler)
        {
            _handler = handler;
            _listener.Start();
            // The accept loop runs without being awaited and ends when Dispose stops the listener.
            _ = AcceptLoop();
        }

        /// <summary>
        /// Adapts a synchronous handler to the task-returning one.
        /// </summary>
        public TestServer(Func<ReceivedRequest, string> handler) : this(r => Task.FromResult(handler(r)))
        {
        }

        public string Url => $"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}";

        /// <summary>An answer that stops inside its headers, so the client has no response to retry on its own.</summary>
        public const string CutOff = "HTTP/1.1 200 OK\r\n";

        public static string Reply(int status, string body, string contentType = "application/json")
        {
            // Content-Length counts UTF-8 bytes, not characters: "café" is 4 characters but 5
            // bytes.
            var bytes = Encoding.UTF8.GetByteCount(body);
            return $"HTTP/1.1 {status} X\r\nContent-Type: {contentType}\r\nContent-Length: {bytes}\r\nConnection: close\r\n\r\n{body}";
        }

        /// <summary>A url on 127.0.0.1 whose port nothing listens on.</summary>
        public static string ClosedPortUrl()
        {
            // Binds to a free port and releases it at once, so at return nothing listens there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return $"http://127.0.0.1:{port}";
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    // Stopping the listener makes the accept throw, which ends the loop.
                    client = await _listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }

                // Each connection is served without being awaited, so slow handlers run side by
                // side.
                _ = Serve(client);
            }
        }

        private async Task Serve(TcpClient client)
        {
            // The client and stream are disposed after a single request, so the server reads one
            // request per connection.
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = await ReadRequest(stream);
                    // The request is recorded before the handler runs, so requests that never get
                    // an answer are still counted.
                    Requests.Enqueue(request);
                    var reply = await _handler(request);
                    // A null reply writes nothing, and disposing the client closes the connection.
                    if (reply != null)
                    {
                        var bytes = Encoding.UTF8.GetBytes(reply);
                        await stream.WriteAsync(bytes, 0, bytes.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static async Task<ReceivedRequest> ReadRequest(NetworkStream stream)
        {
            var head = new List<byte>();
            var one = new byte[1];
            // Reads one byte at a time until the buffer ends in "\r\n\r\n", which it detects by
            // checking the last and third-from-last bytes for '\n'. Reading one byte at a time
            // keeps body bytes out of the header buffer.
            while (head.Count < 4 || head[head.Count - 1] != '\n' || head[head.Count - 3] != '\n')
            {
                if (await stream.ReadAsync(one, 0, 1) == 0)
                {
                    throw new IOException("closed");
                }

                head.Add(one[0]);
            }

            // RemoveEmptyEntries drops the blank line that ends the header block.
            var lines = Encoding.ASCII.GetString(head.ToArray()).Split("\r\n", StringSplitOptions.RemoveEmptyEntries);
            var first = lines[0].Split(' ');
            var request = new ReceivedRequest { Method = first[0], Path = first[1] };
            for (var i = 1; i < lines.Length; i++)
            {
                var colon = lines[i].IndexOf(':');
                // A header name that repeats overwrites the earlier value, and the dictionary
                // ignores case.
                request.Headers[lines[i].Substring(0, colon)] = lines[i].Substring(colon + 1).Trim();
            }

            // Without a Content-Length header the body is empty.
            var length = request.Headers.TryGetValue("Content-Length", out var value) ? int.Parse(value) : 0;
            var body = new byte[length];
            // Reads until the whole body has arrived. A read of 0 means the client closed early,
            // and that surfaces as an IOException.
            for (var read = 0; read < length;)
            {
                var n = await stream.ReadAsync(body, read, length - read);
                if (n == 0)
                {
                    throw new IOException("closed");
                }

                read += n;
            }

            request.Body = Encoding.UTF8.GetString(body);
            return request;
        }

        /// <summary>
        /// Stopping the listener ends the accept loop; connections still being served are not
        /// touched.
        /// </summary>
        public void Dispose() => _listener.Stop();
    }
}
