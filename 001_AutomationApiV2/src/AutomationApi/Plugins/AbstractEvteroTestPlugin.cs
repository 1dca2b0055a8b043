/*
 * Maps three GET routes to handlers that move onto the game's thread and only then write the
 * response, so every walk of the container tree happens there. Lookups go through the wrapper's
 * FindAll with a filter built from the query string. The wrapper's converter turns the matching
 * containers into DTOs.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AutomationApi.Navigator.Container;
using AutomationApi.Wrapper;
using Evtero.Threading;
using HttpListener.Contract.HttpCommands;
using HttpServer.AutomationApi.Plugins;
using HttpServer.AutomationApi.Response;
using HttpServer.HttpCommands;
using HttpServer.Response;

namespace AutomationApi.Plugins
{
    /// <summary>
    /// The test server's commands over a wrapped game, each run on the game's thread:
    /// GET /scene/tree gives the whole tree, GET /scene/elements?id=ID&amp;type=TYPE the nodes that
    /// match every given filter, GET /scene/attribute?id=ID&amp;name=NAME the first such node's
    /// attribute as text. A node that is not found gives 404 with code 1.
    /// </summary>
    public abstract class AbstractEvteroTestPlugin : ITestPlugin
    {
        protected readonly AbstractGameWrapper _wrapper;
        readonly Dictionary<HttpCommand, IHttpCommandHandler> _handlers;

        protected AbstractEvteroTestPlugin(AbstractGameWrapper wrapper)
        {
            _wrapper = wrapper;
            _handlers = new Dictionary<HttpCommand, IHttpCommandHandler>
            {
                { new HttpCommand("/scene/tree", HttpMethod.GET.ToString()), new Handler(this, SendTree) },
                { new HttpCommand("/scene/elements", HttpMethod.GET.ToString()), new Handler(this, SendElements) },
                { new HttpCommand("/scene/attribute", HttpMethod.GET.ToString()), new Handler(this, SendAttribute) },
            };
        }

        public IEnumerable<KeyValuePair<HttpCommand, IHttpCommandHandler>> GetHandlersForRegistration()
        {
            return _handlers;
        }

        void SendTree(ITestContext context)
        {
            context.SendAsJson(_wrapper.Converter.ConvertTree(_wrapper.Root), 200);
        }

        void SendElements(ITestContext context)
        {
            context.SendAsJson(_wrapper.Converter.Convert(_wrapper.FindAll(GetFilter(context))), 200);
        }

        void SendAttribute(ITestContext context)
        {
            var found = _wrapper.FindAll(GetFilter(context));
            if (found.Count == 0)
            {
                context.SendAsJson(new ResponseBase { code = 1, message = "No such element" }, 404);
                return;
            }

            // Only the first match in FindAll's depth-first order is read; any other matches are
            // ignored.
            context.SendAsString(found[0].GetAttribute(GetQuery(context, "name")), 200);
        }

        static Func<IGameComponentContainer, bool> GetFilter(ITestContext context)
        {
            var id = GetQuery(context, "id");
            var type = GetQuery(context, "type");

            // A missing query key leaves that filter open, so a request with neither key matches
            // every node, the root included. Ordinal comparison counts case, e.g. ?type=Button
            // matches only a TypeName of exactly "Button".
            return container => (id == null || string.Equals(container.Id, id, StringComparison.Ordinal))
                && (type == null || string.Equals(container.TypeName, type, StringComparison.Ordinal));
        }

        static string GetQuery(ITestContext context, string key)
        {
            // A null query dictionary is treated as having no keys. An absent key gives null,
            // which the filter reads as no constraint.
            return context.Query != null && context.Query.TryGetValue(key, out var value) ? value : null;
        }

        /// <summary>
        /// Adapts one send method to the handler interface, holding the plugin so it can reach the
        /// game for the thread switch.
        /// </summary>
        sealed class Handler : IHttpCommandHandler
        {
            readonly AbstractEvteroTestPlugin _plugin;
            readonly Action<ITestContext> _send;

            public Handler(AbstractEvteroTestPlugin plugin, Action<ITestContext> send)
            {
                _plugin = plugin;
                _send = send;
            }

            public async Task Handle(ITestContext context)
            {
                // Resuming on the game's thread before sending keeps tree walks on the thread the
                // wrapper requires.
                await SwitchContext.To(_plugin._wrapper.Game.GameThreadEnvironment);

                _send(context);
            }
        }
    }
}
