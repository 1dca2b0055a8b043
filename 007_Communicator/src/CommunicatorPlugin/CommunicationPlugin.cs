/*
 * Exposes the communicator over the test HTTP server. One CommandProcessor is built around the
 * given game and served by a single POST route, /communicator/processCommand, whose handler is
 * handed out for registration.
 */
using System.Collections.Generic;
using System.Linq;
using HttpListener.Contract.HttpCommands;
using HttpServer.AutomationApi.Plugins;
using HttpServer.HttpCommands;
using Evtero;

namespace CommunicatorPlugin
{
    public class CommunicationPlugin : ITestPlugin
    {
        private readonly Dictionary<HttpCommand, IHttpCommandHandler> _api;

        public CommunicationPlugin(GameV3 game)
        {
            var processor = new Communicator.Listener.CommandProcessor(game);
            _api = new Dictionary<HttpCommand, IHttpCommandHandler>();
            _api.Add(new HttpCommand("/communicator/processCommand", HttpMethod.POST.ToString()), new CommunicatorCommandHandler(processor));
        }

        public IEnumerable<KeyValuePair<HttpCommand, IHttpCommandHandler>> GetHandlersForRegistration()
        {
            // A copy of the pairs, so callers can't change the plugin's table.
            return _api.ToArray();
        }
    }
}
