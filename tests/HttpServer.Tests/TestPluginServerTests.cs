/*
 * Exercises TestPluginServer, which takes its commands from plugins and answers in JSON. Each test
 * builds plugins with Plugin.Add, starts the server on a free port for the Win32LocalHost platform
 * and sends requests with Host localhost. Cases cover a JSON reply, a JSON 404 for an unregistered
 * method and path pair, rejection of a command two plugins repeat, a JSON error for a throwing
 * command, tolerated repeated Start and Stop with a restart, and a platform with no host.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using HttpListener;
using HttpServer.AutomationApi;
using HttpServer.AutomationApi.Exceptions;
using HttpServer.AutomationApi.Response;
using Newtonsoft.Json;
using HttpMethod = HttpServer.HttpCommands.HttpMethod;

namespace HttpServer.Tests
{
    public class TestPluginServerTests
    {
        private const string Host = "localhost";

        private static TestPluginServer Start(int port, params Plugin[] plugins)
        {
            // Plugins register in the order given, which decides which one a repeated command is
            // blamed on.
            var server = new TestPluginServer(new HttpListenerDefaultFactory(), HostingPlatform.Win32LocalHost, port, new NewtonsoftConverter(), plugins);
            server.Start();
            return server;
        }

        [Fact]
        public async Task RegisteredCommandAnswersRequest()
        {
            var port = Net.FreePort();
            var server = Start(port, new Plugin().Add("/ping", HttpMethod.GET, c => c.SendAsJson(new ResponseBase { code = 7, message = "pong" }, 200)));
            try
            {
                var response = await Net.Send(port, "GET", "/ping", host: Host);

                Assert.Equal(HttpStatusCode.OK, response.StatusCode);
                // SendAsJson sets the media type to application/json.
                Assert.Equal("application/json", response.Content.Headers.ContentType.MediaType);
                var body = JsonConvert.DeserializeObject<ResponseBase>(await response.Content.ReadAsStringAsync());
                Assert.Equal(7, body.code);
                Assert.Equal("pong", body.message);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task UnknownCommandGetsNotFoundAsJson()
        {
            var port = Net.FreePort();
            var server = Start(port, new Plugin().Add("/ping", HttpMethod.GET, c => c.SendAsString("pong", 200)));
            try
            {
                // Same path, other method: the command is the pair.
                var response = await Net.Send(port, "POST", "/ping", body: "{}", host: Host);

                Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
                var message = JsonConvert.DeserializeObject<string>(await response.Content.ReadAsStringAsync());
                // The message shows the path upper-cased with the method after a colon; only its
                // start is checked.
                Assert.StartsWith("HttpCommand Path Not found '/PING:POST (arguments: ", message);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void CommandRegisteredTwiceFailsWithThePluginThatRepeatsIt()
        {
            var first = new Plugin().Add("/ping", HttpMethod.GET, c => { });
            var second = new OtherPlugin();
            // Differs from the first command only in case, which still counts as the same command.
            second.Add("/PING", HttpMethod.GET, c => { });

            var error = Assert.Throws<PluginRegistrationException>(() =>
                new TestPluginServer(new HttpListenerDefaultFactory(), HostingPlatform.Win32LocalHost, Net.FreePort(), new NewtonsoftConverter(), first, second));

            // The message names the method and path of the repeated command and the type name of
            // the plugin that repeated it, hence the empty subclass.
            Assert.Equal("GET:/PING from OtherPlugin could not be registred, such command already exist in on of previous plugins", error.Message);
        }

        [Fact]
        public async Task CommandThatThrowsGetsApiErrorAsJson()
        {
            var port = Net.FreePort();
            var server = Start(port, new Plugin().Add("/fail", HttpMethod.GET, c => throw new InvalidOperationException("boom")));
            try
            {
                var response = await Net.Send(port, "GET", "/fail", host: Host);

                Assert.Equal(HttpStatusCode.InternalServerError, response.StatusCode);
                var body = JsonConvert.DeserializeObject<ResponseBase>(await response.Content.ReadAsStringAsync());
                // A throwing command gets code -1 and a message carrying the server assembly's
                // version and the exception's type and text.
                Assert.Equal(-1, body.code);
                Assert.Contains($"API version {typeof(TestPluginServer).Assembly.GetName().Version}.", body.message);
                Assert.Contains("Internal server error System.InvalidOperationException: boom", body.message);
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public async Task RepeatedStartAndStopAreIgnoredAndServerRestarts()
        {
            var port = Net.FreePort();
            var server = Start(port, new Plugin().Add("/ping", HttpMethod.GET, c => c.SendAsString("pong", 200)));
            // Start on a running server and Stop on a stopped one do nothing here.
            server.Start();
            server.Stop();
            server.Stop();

            // With the server stopped nothing listens on the port, so the request itself fails.
            await Assert.ThrowsAsync<HttpRequestException>(() => Net.Send(port, "GET", "/ping", host: Host));

            server.Start();
            try
            {
                var response = await Net.Send(port, "GET", "/ping", host: Host);
                Assert.Equal("pong", await response.Content.ReadAsStringAsync());
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void PlatformWithoutHostFails()
        {
            Assert.Throws<LocalHostIsNotDefinedException>(() =>
                new TestPluginServer(new HttpListenerDefaultFactory(), (HostingPlatform)99, Net.FreePort(), new NewtonsoftConverter()));
        }

        /// <summary>
        /// Exists only to give the second plugin a distinct type name for the error message.
        /// </summary>
        private class OtherPlugin : Plugin
        {
        }
    }
}
