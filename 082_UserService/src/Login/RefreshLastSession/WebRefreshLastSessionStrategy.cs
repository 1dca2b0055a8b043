/*
 * Refreshes the web session from the stored authorization context. The overload that takes an
 * authenticator first checks that the stored hash, when nonzero, equals the authenticator's
 * persistent hash, then delegates to the token-only overload. That overload requires a client type
 * in the context and asks the login service to refresh using client information built from the
 * context. It then recreates the context with the same hash and client type and null tokens. Token
 * failures and bans remove the context before the error propagates.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.TimeZoneFormatter;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Login;
using UserService.API.Login.Models;
using UserService.Authorization;

namespace UserService.Login.RefreshLastSession
{
    public class WebRefreshLastSessionStrategy : IRefreshLastSessionStrategy
    {
        private readonly ILoginService _loginService;
        private readonly IClientInfo _clientInfo ;
        private readonly ILogger _logger;
        private readonly ITimeZoneFormatter _timeZoneFormatter;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;

        public WebRefreshLastSessionStrategy(ILoginService loginService, IClientInfo clientInfo, ILogger logger, ITimeZoneFormatter timeZoneFormatter, IAuthorizationContextProvider authorizationContextProvider)
        {
            _loginService = loginService;
            _clientInfo = clientInfo;
            _logger = logger;
            _timeZoneFormatter = timeZoneFormatter;
            _authorizationContextProvider = authorizationContextProvider;
        }

        public async Task RefreshAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            var persistentHash = authenticator.GetPersistentHash();
            // A stored hash of 0 skips the check. For example, stored 42 with persistent hash 7
            // throws, while stored 0 with hash 7 continues to the refresh.
            if (_authorizationContextProvider.AuthorizationContext.AuthenticatorHash != 0 
                && _authorizationContextProvider.AuthorizationContext.AuthenticatorHash != persistentHash)
            {
                throw new LoginFailedException("Refresh_token corresponds to another user authenticator");
            }

            await RefreshAsync(cancellationToken);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            var authenticationContext = _authorizationContextProvider.AuthorizationContext;
    
            // A null or empty client type is treated as no logged-in user, so the refresh is
            // refused before any service call.
            if (string.IsNullOrEmpty(authenticationContext.ClientType))
            {
                throw new LoginFailedException("There is no user for refresh found. Login required.");
            }
            try
            {
                var clientInfo = new ClientInformationRequestParameters
                {
                    clientVersion = _clientInfo.ClientVersion,
                    clientType = authenticationContext.ClientType,
                    timeZone = _timeZoneFormatter.GetTimeZone(),
                    clientLanguage = _clientInfo.ClientLanguage,
                    containerType = _clientInfo.ContainerType,
                    marketType = _clientInfo.MarketType,
                    platformType = _clientInfo.PlatformType
                };
                // Only building the parameters and this call are inside the try, so only their
                // TokenException and UserIsBannedException are translated.
                await _loginService.RefreshWebAsync(clientInfo, cancellationToken);
            }
            catch (TokenException tokenException)
            {
                // The context is removed before throwing, so a failed refresh leaves no user in
                // it; the token exception is kept as the inner exception.
                _authorizationContextProvider.RemoveContext();
                _logger.Log(LogLevel.Warning, "Invalid refresh_token.");
                throw new LoginFailedException("Refresh_token validation on backend failed", tokenException);
            }
            catch (UserIsBannedException)
            {
                // The context is cleared for a banned user too, but the ban exception is rethrown
                // unchanged.
                _authorizationContextProvider.RemoveContext();
                _logger.Log(LogLevel.Warning, "User is banned.");
                throw;
            }
            // The context is rebuilt from values read before the refresh call, so the hash and
            // client type carry over and both tokens are null.
            _authorizationContextProvider.CreateContext(authenticationContext.AuthenticatorHash, authenticationContext.ClientType, null, null);
        }
    }
}
