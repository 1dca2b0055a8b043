/*
 * Hosts a minimal ASP.NET Core app on the loopback address for tests. Start builds the app, sends
 * every request to the given handler and starts listening. Url reports the address the server
 * actually bound, and DisposeAsync stops the host before disposing it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace Core.Tests
{
    /// <summary>
    /// The tests' own HTTP server on 127.0.0.1 and a free port, answering through the handler.
    /// </summary>
    public sealed class TestServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private TestServer(WebApplication app)
        {
            _app = app;
        }

        /// <summary>
        /// Gives null if no IServer is registered; otherwise it returns the first bound address,
        /// which exists only after Start has run.
        /// </summary>
        public string Url => _app.Services.GetService(typeof(IServer)) is IServer server
            ? server.Features.Get<IServerAddressesFeature>().Addresses.First()
            : null;

        public static async Task<TestServer> Start(RequestDelegate handler)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            // Port 0 lets the operating system pick a free port, so Url is the only way to learn
            // which one it chose.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var app = builder.Build();
            app.Run(handler);
            await app.StartAsync();
            return new TestServer(app);
        }

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }
    }
}
