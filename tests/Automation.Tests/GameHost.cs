using System;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Evtero;
using Evtero.Platform;
using Evtero.Platform.Null;
using HttpServer.Response;
using Newtonsoft.Json;

// Each game registers its scene readers in the engine's shared default reader managers, which two games made
// at once break: one test at a time, as the device runs one game.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Automation.Tests
{
    /// <summary>
    /// A V3 game on the null platform whose loop runs on a thread of its own, as on a device: the
    /// scene is built on that thread before the loop starts, and the servers' handlers marshal to it.
    /// </summary>
    internal sealed class GameHost : IDisposable
    {
        private readonly Thread _thread;

        public GameHost(Action<GameV3> build)
        {
            Exception error = null;
            using var ready = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                try
                {
                    var platform = new NullPlatform(new NullPlatformOptions { DisplayMode = new DisplayMode(800, 600, ScreenOrientation.Unsupported) });
                    Game = new GameV3(platform, 1);
                    build(Game);
                }
                catch (Exception e)
                {
                    error = e;
                }

                ready.Set();
                if (error == null)
                    Game.Run();
            }) { IsBackground = true };
            _thread.Start();
            ready.Wait();
            if (error != null)
                throw error;
        }

        public GameV3 Game { get; private set; }

        public void Dispose()
        {
            Game.Exit();
            _thread.Join(TimeSpan.FromSeconds(5));
        }
    }

    /// <summary>The JSON converter a host hands to the test server.</summary>
    internal sealed class JsonConverter : IJsonConverter
    {
        public object Deserialize(Type type, string strJson) => JsonConvert.DeserializeObject(strJson, type);

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }

    internal static class Net
    {
        private static readonly HttpClient Client = new HttpClient();

        /// <summary>
        /// To 127.0.0.1 with the Host header the server's "localhost" prefix matches.
        /// </summary>
        public static Task<HttpResponseMessage> Send(int port, HttpMethod method, string pathAndQuery, HttpContent content = null)
        {
            var request = new HttpRequestMessage(method, $"http://127.0.0.1:{port}{pathAndQuery}") { Content = content };
            request.Headers.Host = $"localhost:{port}";
            return Client.SendAsync(request);
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
