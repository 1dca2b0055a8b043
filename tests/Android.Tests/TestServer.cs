/*
 * Runs an HttpListener on a loopback port and hands each incoming request to the test's handler in
 * a background loop. It closes each response after the handler returns; Dispose closes the
 * listener.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Android.Tests
{
    /// <summary>The test's own server on 127.0.0.1 and a free port, answering each request with the handler.</summary>
    sealed class TestServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();

        public TestServer(Func<HttpListenerContext, Task> handler)
        {
            // Port 0 lets the system choose a free port; the probe is stopped again so
            // HttpListener can take that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
            probe.Stop();
            listener.Prefixes.Add(Url);
            listener.Start();
            _ = Task.Run(async () => {
                while (listener.IsListening) {
                    var context = await listener.GetContextAsync();
                    await handler(context);
                    // Closing the response sends what the handler wrote, so handlers need not
                    // close it themselves.
                    context.Response.Close();
                }
            });
        }

        public string Url { get; }
        public void Dispose() => listener.Close();
    }
}
