/*
 * Plugs a game into the shared test plugin base by wrapping it in the V2 GameWrapper, which
 * supplies the V2 DTO converter and container factory.
 */
using AutomationApi.Navigator.Mapping;
using AutomationApi.Wrapper;
using AutomationApi.V2.API;
using AutomationApi.V2.Mapping;
using AutomationApi.V2.Navigator.Container;
using HttpListener.Contract.HttpCommands;
using HttpServer.HttpCommands;
using Evtero;
using Evtero.Scene.V2;
using System.Collections.Generic;
using AutomationApi.V2.Wrapper;
using AutomationApi.Plugins;

namespace AutomationApi.V2.Plugins
{
    public class EvteroTestPluginV2 : AutomationApi.Plugins.AbstractEvteroTestPlugin
    {
        readonly Dictionary<HttpCommand, IHttpCommandHandler> _api;

        public EvteroTestPluginV2(Game game) : base(new GameWrapper(game))
        {}
    }
}
