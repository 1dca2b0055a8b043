/*
 * Connect behaviour with the same two calls as IConnectFlow; IRegistrationFacade binds one to each
 * authenticator type.
 */
using System.Threading.Tasks;
using System.Threading;

namespace UserService.Connect
{
    public interface IConnectStrategy
    {
        Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
