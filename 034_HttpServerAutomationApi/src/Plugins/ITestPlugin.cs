/*
 * Contract for plugins that supply HTTP command handlers; TestPluginServer registers each returned
 * pair and rejects commands duplicated across plugins.
 */
using System.Collections.Generic;
using HttpListener.Contract.HttpCommands;
using HttpServer.HttpCommands;

namespace HttpServer.AutomationApi.Plugins
{
    public interface ITestPlugin
    {
        /// <summary>
        /// Returns http command handlers
        /// </summary>
        IEnumerable<KeyValuePair<HttpCommand, IHttpCommandHandler>> GetHandlersForRegistration();
    }
}
