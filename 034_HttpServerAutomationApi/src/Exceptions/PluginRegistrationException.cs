/*
 * Signals that a plugin offered an HTTP command that an earlier plugin already registered; its
 * message names the command and the plugin's type.
 */
using System;
using HttpListener.Contract.HttpCommands;
using HttpServer.Exceptions;

namespace HttpServer.AutomationApi.Exceptions
{
    public class PluginRegistrationException : HttpServerException
    {
        public PluginRegistrationException(HttpCommand command, Type pluginType) :
            base($"{command} from {pluginType.Name} could not be registred, such command already exist in on of previous plugins")
        {
        }
    }
}
