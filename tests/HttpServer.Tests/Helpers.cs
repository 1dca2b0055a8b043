/*
 * Test doubles shared by the server tests: a Newtonsoft JSON converter, a handler and plugin that
 * wrap lambdas as commands, and a loopback client with a free-port finder. Tests pick a port with
 * FreePort, start a server on it with handlers built here, then call Send against that port.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading.Tasks;
using HttpListener.Contract.HttpCommands;
using HttpServer.AutomationApi.Plugins;
using HttpServer.HttpCommands;
using HttpMethod = HttpServer.HttpCommands.HttpMethod;
using HttpServer.Response;
using Newtonsoft.Json;

namespace HttpServer.Tests
{
    /// <summary>The JSON converter a host hands to the server.</summary>
    internal class NewtonsoftConverter : IJsonConverter
    {
        public object Deserialize(Type type, string strJson) => JsonConvert.DeserializeObject(strJson, type);

        public string Serialize(object obj) => JsonConvert.SerializeObject(obj);
    }

    internal class Handler : IHttpCommandHandler
    {
        private readonly Action<ITestContext> _action;

        public Handler(Action<ITestContext> action)
        {
            _action = action;
        }

        public Task Handle(ITestContext context)
        {
            // The action runs synchronously, so an exception it throws leaves Handle directly
            // rather than through a faulted task.
            _action(context);
            return Task.CompletedTask;
        }
    }

    internal class Plugin : ITestPlugin
    {
        private readonly List<KeyValuePair<HttpCommand, IHttpCommandHandler>> _handlers = new List<KeyValuePair<HttpCommand, IHttpCommandHandler>>();

        public Plugin Add(string path, HttpMethod method, Action<ITestContext> action)
        {
            // The command is keyed by the path and the enum's name, so HttpMethod.GET becomes
            // "GET"; nothing here rejects a repeated pair, the server receiving the list checks
            // that.
            _handlers.Add(new KeyValuePair<HttpCommand, IHttpCommandHandler>(new HttpCommand(path, method.ToString()), new Handler(action)));
            return this;
        }

        /// <summary>
        /// Returns the list itself in insertion order, so commands added later are seen too.
        /// </summary>
        public IEnumerable<KeyValuePair<HttpCommand, IHttpCommandHandler>> GetHandlersForRegistration() => _handlers;
    }

    internal static class Net
    {
        /// <summary>
        /// Sends to 127.0.0.1; host names the Host header, which the listener matches against its
        /// prefix.
        /// </summary>
        public static Task<HttpResponseMessage> Send(int port, string method, string pathAndQuery,
            string body = null, string acceptEncoding = null, string host = null)
        {
            var request = new HttpRequestMessage(new System.Net.Http.HttpMethod(method), $"http://127.0.0.1:{port}{pathAndQuery}");
            if (host != null)
                request.Headers.Host = $"{host}:{port}";
            if (body != null)
                request.Content = new StringContent(body);
            if (acceptEncoding != null)
                request.Headers.TryAddWithoutValidation("Accept-Encoding", acceptEncoding);
            return Client.SendAsync(request);
        }

        /// <summary>
        /// One client reused by every Send.
        /// </summary>
        private static readonly HttpClient Client = new HttpClient();

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused loopback port; the listener is stopped again
            // so the server under test can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
