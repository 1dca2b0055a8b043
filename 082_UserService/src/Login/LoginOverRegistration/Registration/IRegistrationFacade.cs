/*
 * The Set methods bind a registration, connect or delete strategy to the authenticator type given
 * as the type argument. The async methods take an authenticator instance and cover registration,
 * connecting, connect evaluation and account deletion.
 */
using System.Threading.Tasks;
using UserService.Connect;
using UserService.Logout;
using System.Threading;

namespace UserService.Login.LoginOverRegistration.Registration
{
    public interface IRegistrationFacade
    {
        void SetRegistrationStrategy<TAuthenticator>(IRegistrationStrategy strategy) where TAuthenticator : IAuthenticator;
        void SetConnectStrategy<TAuthenticator>(IConnectStrategy strategy) where TAuthenticator : IAuthenticator;
        void SetDeleteAccountStrategy<TAuthenticator>(IDeleteAccountStrategy strategy) where TAuthenticator : IAuthenticator;

        Task<RegistrationResult> RegisterAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task DeleteAccountAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
    }
}
