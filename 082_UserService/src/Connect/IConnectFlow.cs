/*
 * Connect flow for an authenticator: one call performs the connect, the other only evaluates it
 * and returns a ConnectEvaluationResult.
 */
using System.Threading.Tasks;
using System.Threading;

namespace UserService.Connect
{
    public interface IConnectFlow
    {
        Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
