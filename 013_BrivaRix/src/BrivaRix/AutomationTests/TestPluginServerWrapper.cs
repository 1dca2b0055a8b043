using Autofac;
using HttpServer.AutomationApi;
using Evtero;

namespace BrivaRix.AutomationTests
{
    public class TestPluginServerWrapper
    {
        /// <summary>
        /// Calls to this method are removed at compile time unless AUTOMATION_TESTS_BUILD or
        /// DEV_BUILD is defined. Either symbol alone keeps the call.
        /// </summary>
        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Initialize(GameV3 game, IContainer container, HostingPlatform hostingPlatform, int port)
        {

        }

        /// <summary>
        /// Compiled out like Initialize unless one of the two symbols is defined.
        /// </summary>
        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Start()
        {

        }

        [System.Diagnostics.Conditional("AUTOMATION_TESTS_BUILD")]
        [System.Diagnostics.Conditional("DEV_BUILD")]
        public void Stop()
        {

        }
    }
}
