/*
 * Builds, starts and stops a TestPluginServer that serves test plugins over HTTP on a given port.
 * Each public method is Conditional on AUTOMATION_TESTS_BUILD or DEV_BUILD, so calls to it are
 * dropped in builds that define neither symbol, and _server stays null. Initialize must run before
 * Start. Start and Stop do nothing while no server has been built.
 */
using System.Collections.Generic;
using Autofac;
using CommunicatorPlugin;
using HttpListener;
using HttpServer.AutomationApi;
using HttpServer.AutomationApi.Plugins;
using HttpServer.Response;
using Telrania.Serialization;
using Evtero;

namespace BrivaRix.AutomationTests
{
    public class TestPluginServerWrapper
    {
        private TestPluginServer _server;

        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Initialize(GameV3 game, IContainer container, HostingPlatform hostingPlatform, int port)
        {
            // The communicator plugin drives a V3 game; the container adds any plugin registered in it.
            var plugins = new List<ITestPlugin>();
            // With a null game, the server gets only the plugins registered in the container.
            if (game != null)
            {
                plugins.Add(new CommunicationPlugin(game));
            }

            // Adds every ITestPlugin registered in the container. An empty set is allowed.
            plugins.AddRange(container.Resolve<IEnumerable<ITestPlugin>>());

            // The Evtero HostingPlatform is cast to the server's own enum, so the two enums must
            // share numeric values.
            _server = new TestPluginServer(
                new HttpListenerDefaultFactory(),
                (HttpServer.AutomationApi.HostingPlatform)hostingPlatform,
                port,
                new DtoJsonConverter(container.Resolve<IDtoFormatter>()),
                plugins.ToArray());
        }

        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Start()
        {
            _server?.Start();
        }

        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Stop()
        {
            _server?.Stop();
        }

        /// <summary>
        /// The server's JSON goes through the program's DTO formatter.
        /// </summary>
        private sealed class DtoJsonConverter : IJsonConverter
        {
            private readonly IDtoFormatter _formatter;

            public DtoJsonConverter(IDtoFormatter formatter)
            {
                _formatter = formatter;
            }

            /// <summary>
            /// Both directions delegate to the program's DTO formatter, so the test server uses the
            /// same JSON format as the rest of the program.
            /// </summary>
            public object Deserialize(System.Type type, string strJson) => _formatter.Deserialize(type, strJson);

            public string Serialize(object obj) => _formatter.Serialize(obj);
        }
    }
}
