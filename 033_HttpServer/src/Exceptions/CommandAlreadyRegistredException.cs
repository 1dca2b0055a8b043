/*
 * Raised by HttpCommandHandlerCollection.AddHandler on a second registration of one command,
 * naming it through ToString.
 */
using HttpListener.Contract.HttpCommands;

namespace HttpServer.Exceptions
{
    public class CommandAlreadyRegistredException : HttpServerException
    {
        public CommandAlreadyRegistredException(HttpCommand command) : base($"{command} is already registered")
        {
        }
    }
}
