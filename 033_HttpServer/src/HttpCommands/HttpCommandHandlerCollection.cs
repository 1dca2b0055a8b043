/*
 * Routes each request to the handler registered for its HttpCommand and otherwise falls back to a
 * 404 JSON reply; being an IHttpCommandHandler itself, it can act as SimpleTestServer's single
 * handler.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using HttpListener.Contract.HttpCommands;
using HttpServer.Exceptions;
using HttpServer.Response;

namespace HttpServer.HttpCommands
{
    public class HttpCommandHandlerCollection : IHttpCommandHandler
    {
        /// <summary>
        /// Keyed by HttpCommand, so matching relies on that type's own equality.
        /// </summary>
        private readonly Dictionary<HttpCommand, IHttpCommandHandler> _handlers = new Dictionary<HttpCommand, IHttpCommandHandler>();
        private readonly IHttpCommandHandler _notFoundHandler = new HttpCommandNotFoundHandler();

        public Task Handle(ITestContext context)
        {
            if (_handlers.ContainsKey(context.HttpCommand))
            {
                return _handlers[context.HttpCommand].Handle(context);
            }
            return _notFoundHandler.Handle(context);
        }

        public void AddHandler(HttpCommand httpCommand, IHttpCommandHandler handler)
        {
            // At most one handler per command; replacing one needs RemoveHandler first.
            if(_handlers.ContainsKey(httpCommand))
                throw new CommandAlreadyRegistredException(httpCommand);

            _handlers.Add(httpCommand, handler);
        }

        public void RemoveHandler(HttpCommand httpCommand)
        {
            // Removing an unregistered command does nothing.
            _handlers.Remove(httpCommand);
        }
    }
}
