/*
 * Answers any unrouted request with status 404 and a JSON-serialized string naming the command,
 * method and query, then returns an already completed task.
 */
using System.Threading.Tasks;
using HttpServer.Response;

namespace HttpServer.HttpCommands
{
    public class HttpCommandNotFoundHandler : IHttpCommandHandler
    {
        public Task Handle(ITestContext context)
        {
            var error = $"HttpCommand Path Not found '{context.HttpCommand.CommandName}:{context.HttpCommand.MethodName} (arguments: {context.Query})'";
            context.SendAsJson(error, 404);
            return Task.CompletedTask;
        }
    }
}
