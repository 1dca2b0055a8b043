/*
 * Restores a session from the stored refresh token: it asks the login service for new tokens and
 * writes them back into the authorization context. The authenticator overload first checks, by
 * persistent hash, that the stored context was made for the same authenticator, and then runs the
 * token-only overload. Failures the caller can recover from by logging in again become
 * LoginFailedException, while banned, suspended and maintenance states are rethrown unchanged. In
 * both groups the unusable context is removed first. Consent errors go to the consent manager,
 * which either satisfies them before one retry or records the decline.
 */
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.TimeZoneFormatter;
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using UserService.API;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Login;
using UserService.API.Login.Models;
using UserService.API.Utils;
using UserService.Authorization;
using UserService.Login.Consents;

namespace UserService.Login.RefreshLastSession
{
    public class RefreshLastSessionStrategy : IRefreshLastSessionStrategy
    {
        private readonly ILoginService _loginService;
        private readonly IClientInfo _clientInfo;
        private readonly ILogger _logger;
        private readonly ITimeZoneFormatter _timeZoneFormatter;
        private readonly IAuthorizationContextProvider _authorizationContextProvider;
        private readonly IUserConsentManager _userConsentManager;

        public RefreshLastSessionStrategy(ILoginService loginService, IClientInfo clientInfo, ILogger logger, ITimeZoneFormatter timeZoneFormatter,
            IAuthorizationContextProvider authorizationContextProvider, IUserConsentManager userConsentManager)
        {
            _loginService = loginService;
            _clientInfo = clientInfo;
            _logger = logger;
            _timeZoneFormatter = timeZoneFormatter;
            _authorizationContextProvider = authorizationContextProvider;
            _userConsentManager = userConsentManager;
        }

        public async Task RefreshAsync(IAuthenticator authenticator, CancellationToken cancellationToken)
        {
            // A hash mismatch throws before any network call, so the login flow registers this
            // authenticator instead of refreshing another user's session.
            var hash = authenticator.GetPersistentHash();
            if (_authorizationContextProvider.AuthorizationContext.AuthenticatorHash != hash)
            {
                throw new LoginFailedException("Refresh_token corresponds to another user authenticator");
            }

            await RefreshAsync(cancellationToken);
        }

        public async Task RefreshAsync(CancellationToken cancellationToken)
        {
            // The context is read once, and this same instance is later passed to TryUpdateContext
            // and TryRemoveContext, so the provider can detect a login or logout that replaced it
            // while the request was running.
            var authenticationContext = _authorizationContextProvider.AuthorizationContext;

            var refreshToken = authenticationContext.RefreshToken;
            // A null token object, or a null or empty value, throws without touching storage.
            if (string.IsNullOrEmpty(refreshToken?.Value))
            {
                throw new LoginFailedException("There is no RefreshToken found. Login required.");
            }

            // An expired token has its context removed before the LoginFailedException is thrown.
            if (!refreshToken.IsValid)
            {
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, "RefreshToken is expired and removed from storage");
                throw new LoginFailedException($"Refresh token '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' is expired. Login required.");
            }

            // These parameters are sent with the refresh and reused unchanged for the consent
            // calls and the retry.
            var parameters = new ClientInformationRequestParameters
            {
                clientVersion = _clientInfo.ClientVersion,
                clientType = authenticationContext.ClientType,
                timeZone = _timeZoneFormatter.GetTimeZone(),
                clientLanguage = _clientInfo.ClientLanguage,
                containerType = _clientInfo.ContainerType,
                marketType = _clientInfo.MarketType,
                platformType = _clientInfo.PlatformType
            };

            LoginResponse response;
            try
            {
                // Exceptions not matched by the catch clauses below, such as transport failures,
                // propagate and leave the context in place.
                response = await _loginService.RefreshAsync(refreshToken.Value, parameters, cancellationToken);
            }
            catch (ConsentRequiredException)
            {
                // The first argument is null because only the refresh token identifies the user
                // here; a refresh is never a first registration.
                await _userConsentManager.ProcessRequiredUserConsentsAsync(null, refreshToken.Value, parameters, isFirstRegistration: false, cancellationToken)
                    .ConfigureAwaitSafe();

                // The retry runs only once. If it throws again, even another consent error, the
                // exception leaves the method, because sibling catch clauses do not handle
                // exceptions raised inside a catch block.
                response = await _loginService.RefreshAsync(refreshToken.Value, parameters, cancellationToken).ConfigureAwaitSafe();
            }
            catch(ConsentDeclinedException ex)
            {
                // The consent manager adds its extra data and then the decline is rethrown, with
                // the stored context kept.
                await _userConsentManager.PopulateDeclinedConsentWithExtraDataAsync(null, refreshToken.Value, parameters, ex, cancellationToken).ConfigureAwaitSafe();
                throw;
            }
            catch (TokenException ex)
            {
                // A token the backend rejects is removed and wrapped in LoginFailedException, so
                // the login flow handles it like a missing token and falls back to registration.
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, $"Invalid refresh_token '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' removed from storage");

                throw new LoginFailedException($"Refresh_token {DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)} validation on backend failed", ex);
            }
            catch (UserIsBannedException)
            {
                // Banned, suspended and maintenance states are rethrown as they are, not as
                // LoginFailedException, so the login flow does not fall back to registration for
                // them. Each of these cases removes the context first.
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, $"User is banned '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' removed from storage");
                throw;
            }
            catch (UserIsSuspendedException)
            {
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, $"User is suspended '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' removed from storage");
                throw;
            }
            catch (UserIsInMaintenanceException)
            {
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, $"User is in maintenance '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' removed from storage");
                throw;
            }
            catch (UserServiceApiException ex) when (ex is ConsentRequiredException || ex is ConsentDeclinedException)
            {
                RemoveContext(authenticationContext);
                _logger.Log(LogLevel.Warning, $"Consent required when refreshing session '{DataObfuscationPolicy.ObfuscateSecretString(refreshToken.Value)}' removed from storage");
                throw;
            }

            // A false result is logged as a conflict with a login or logout. The method then
            // throws only if IsLoggedIn(false) is also false; otherwise it returns normally.
            if (!_authorizationContextProvider.TryUpdateContext(authenticationContext, response.SessionToken, response.RefreshToken))
            {
                _logger.Log(LogLevel.Error, "Refresh operation has been cancelled by Login/Logout");
                if (!_authorizationContextProvider.IsLoggedIn(false))
                {
                    throw new LoginFailedException("Refresh operation has been cancelled by Login/Logout");
                }
            }
        }

        /// <summary>
        /// A failed removal is only logged, so the callers above still throw their own exception
        /// afterwards.
        /// </summary>
        private void RemoveContext(IAuthorizationContext context)
        {
            if (!_authorizationContextProvider.TryRemoveContext(context))
            {
                _logger.Log(LogLevel.Error, "Refresh operation conflicted with Login/Logout operation.");
            }
        }
    }
}
