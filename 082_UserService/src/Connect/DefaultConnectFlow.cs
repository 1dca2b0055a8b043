/*
 * Connects the current account with another one identified by an authenticator, and checks
 * beforehand whether such a connect is possible. Both calls go through the registration facade and
 * translate its errors. NotSupportedException becomes InvalidOperationException naming the
 * authenticator type, and UserServiceApiException becomes a connect-specific exception that
 * carries the authenticator. After a successful connect, the stored authorization context is
 * dropped and a new login runs with the same authenticator.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API;
using UserService.Authentication;
using UserService.Authorization;
using UserService.Exceptions;
using UserService.Login;
using UserService.Login.LoginOverRegistration.Registration;

namespace UserService.Connect
{
    public class DefaultConnectFlow : IConnectFlow
    {
        private readonly IRegistrationFacade _registrationFacade;
        private readonly ILoginFlow _loginFlow;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;

        public DefaultConnectFlow(
            IRegistrationFacade registrationFacade,
            ILoginFlow loginFlow,
            IAuthorizationContextProvider authorizationContextProvider)
        {
            _registrationFacade = registrationFacade;
            _loginFlow = loginFlow;
            _authorizationContextProvider = authorizationContextProvider;
        }

        public async Task ConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            try
            {
                await _registrationFacade.ConnectAsync(authenticator, cancellationToken);
            }
            catch (NotSupportedException ex)
            {
                throw new InvalidOperationException(
                    $"Connect is not available for authenticator {authenticator.GetType()}", ex);
            }
            catch (UserServiceApiException ex)
            {
                throw new AccountConnectUnavailableException(authenticator, ex);
            }

            // Runs only after the connect succeeded, so a failed connect leaves the current
            // context in place; the login then uses the connected authenticator.
            _authorizationContextProvider.RemoveContext();
            await _loginFlow.LoginAsync(authenticator, cancellationToken);
        }

        /// <summary>
        /// Passes the result through unchanged and only maps the two exception types; other
        /// exceptions propagate as they are.
        /// </summary>
        public async Task<ConnectEvaluationResult> EvaluateConnectAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            try
            {
                return await _registrationFacade.EvaluateConnectAsync(authenticator, cancellationToken);
            }
            catch (NotSupportedException ex)
            {
                throw new InvalidOperationException(
                    $"Evaluate connect is not available for authenticator {authenticator.GetType()}", ex);
            }
            catch (UserServiceApiException ex)
            {
                throw new AccountEvaluateConnectFailedException(authenticator, ex);
            }
        }
    }
}
