/*
 * Logs out by deleting the account through the registration facade, then removing the stored
 * authorization context when IsLoggedIn(authenticator, false) holds.
 */
using Melretix.Threading.Tasks;
using System.Threading;
using System.Threading.Tasks;
using UserService.Authorization;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Logout
{
    public class DefaultLogoutFlow : ILogoutFlow
    {
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IRegistrationFacade _registrationFacade;

        public DefaultLogoutFlow(IAuthorizationContextProvider authorizationContextProvider, IRegistrationFacade registrationFacade)
        {
            _authorizationContextProvider = authorizationContextProvider;
            _registrationFacade = registrationFacade;
        }

        public async Task LogoutAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // If the deletion throws, the exception propagates and the context is left untouched,
            // since the check below is never reached.
            await _registrationFacade.DeleteAccountAsync(authenticator, cancellationToken);

            if (_authorizationContextProvider.IsLoggedIn(authenticator, false))
            {
                _authorizationContextProvider.RemoveContext();
            }
        }
    }
}
