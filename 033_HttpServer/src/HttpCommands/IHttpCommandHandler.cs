/*
 * Contract for request handlers; SimpleTestServer turns their exceptions into server errors.
 */
using System.Threading.Tasks;
using HttpServer.Response;

namespace HttpServer.HttpCommands
{
    public interface IHttpCommandHandler
    {
        Task Handle(ITestContext context);
    }
}
