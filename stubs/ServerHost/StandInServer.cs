// The hosting that the stand-in servers under stubs/ share (it stands in for nothing itself): an
// HTTP server on 127.0.0.1 and the port given (0: a free one), started in-process and stopped,
// with JSON bodies read and written as the clients' own formatter does.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIns
{
    public abstract class StandInServer : IAsyncDisposable
    {
        private WebApplication _app;

        /// <summary>The server's base url, http://127.0.0.1:PORT, without a trailing slash.</summary>
        public string Url { get; private set; }

        protected async Task ListenAsync(int port)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            _app = builder.Build();
            Map(_app);
            await _app.StartAsync();
            Url = _app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First().TrimEnd('/');
        }

        /// <summary>The server's routes.</summary>
        protected abstract void Map(WebApplication app);

        protected static async Task<JObject> ReadJson(HttpRequest request)
        {
            var text = await new StreamReader(request.Body).ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        protected static Task WriteJson(HttpResponse response, object body, int status = 200)
        {
            response.StatusCode = status;
            response.ContentType = "application/json";
            return response.WriteAsync(body is JToken token ? token.ToString(Formatting.None) : JsonConvert.SerializeObject(body));
        }

        protected static string NewToken(string kind) => kind + "-" + Guid.NewGuid().ToString("N");

        public async ValueTask DisposeAsync()
        {
            if (_app != null)
            {
                await _app.StopAsync();
                await _app.DisposeAsync();
                _app = null;
            }
        }
    }
}
