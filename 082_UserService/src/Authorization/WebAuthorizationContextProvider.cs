/*
 * Keeps the web client's authorization context in memory and mirrors it to storage, without any
 * locking. Because the session token lives in server-side cookies, login state is judged by client
 * type and authenticator hash. A restored session token is kept, and a restore failure of any kind
 * yields an empty context. Update and removal use the same reference comparison as the non-web
 * provider.
 */
using System;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;
using UserService.API.Login.Models;

namespace UserService.Authorization
{
    public class WebAuthorizationContextProvider : IAuthorizationContextProvider
    {
        private readonly IPersistentStorage _persistentStorage;
        private readonly UserServiceConfig _userServiceConfig;
        private readonly ILogger _logger;
        private AuthorizationContext _authorizationContext;

        public WebAuthorizationContextProvider(
            IPersistentStorage persistentStorage,
            UserServiceConfig userServiceConfig,
            ILogger logger)
        {
            _persistentStorage = persistentStorage;
            _userServiceConfig = userServiceConfig;
            _logger = logger;
        }

        public IAuthorizationContext AuthorizationContext
        {
            get
            {
                // Returns the cached context, which may be an empty one created by an earlier
                // read.
                if (_authorizationContext != default)
                    return _authorizationContext;
                try
                {
                    // There is no fallback to the older shape: a format error is logged like any
                    // other error.
                    _persistentStorage.RestoreData(_userServiceConfig.AuthorizationContextStorageKey, out _authorizationContext);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Warn, $"IPersistentStorage.RestoreData() failed trying to restore data from file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
                }

                // The empty context is cached but not stored; its null client type and zero hash
                // make IsLoggedIn false.
                if (_authorizationContext == default)
                {
                    _authorizationContext = new AuthorizationContext();
                }

                return _authorizationContext;
            }
            // Updates the cache first; a failed write is only logged, so storage may lag behind
            // memory.
            private set
            {
                _authorizationContext = (AuthorizationContext)value;
                try
                {
                    _persistentStorage.StoreData(_userServiceConfig.AuthorizationContextStorageKey, _authorizationContext);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Warn, $"IPersistentStorage.StoreData() failed trying to store data in file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
                }
            }
        }
        
        /// <summary>
        /// Unlike the non-web provider, this reads through the getter, so it can load from storage.
        /// validateSessionToken is ignored.
        /// </summary>
        public bool IsLoggedIn(bool validateSessionToken = false)
        {
            // Web client is unable to analyze SessionToken
            // Backend performs SessionToken analyzing process and store session token in httponly cookies
            var context = AuthorizationContext;
            return !string.IsNullOrEmpty(context.ClientType) && context.AuthenticatorHash != default;
        }

        public bool IsLoggedIn(IAuthenticator authenticator, bool validateSessionToken = false)
        {
            // Web client is unable to analyze SessionToken
            // Backend performs SessionToken analyzing process and store session token in httponly cookies
            return IsLoggedIn(validateSessionToken) &&
                   AuthorizationContext.AuthenticatorHash == authenticator.GetPersistentHash();
        }

        /// <summary>
        /// The returned instance is what TryUpdateContext and TryRemoveContext compare against.
        /// </summary>
        public IAuthorizationContext CreateContext(int authenticatorHash, string clientType, Token sessionToken, Token refreshToken)
        {
            var context = new AuthorizationContext
            {
                AuthenticatorHash = authenticatorHash,
                ClientType = clientType,
                SessionToken = sessionToken,
                RefreshToken = refreshToken
            };
            AuthorizationContext = context;

            return context;
        }

        public IAuthorizationContext CreateContext(IAuthenticator authenticator, Token sessionToken, Token refreshToken)
        {
            return CreateContext(authenticator.GetPersistentHash(), authenticator.ClientType, sessionToken, refreshToken);
        }

        /// <summary>
        /// When nothing has been loaded yet, the field is null, so any context passed in fails the
        /// comparison.
        /// </summary>
        public bool TryUpdateContext(IAuthorizationContext comparand, Token sessionToken, Token refreshToken)
        {
            var updated = new AuthorizationContext
            {
                AuthenticatorHash = comparand.AuthenticatorHash,
                ClientType = comparand.ClientType,
                SessionToken = sessionToken,
                RefreshToken = refreshToken
            };

            if (!ReferenceEquals(_authorizationContext, comparand))
                return false;
            AuthorizationContext = updated;
            return true;
        }

        /// <summary>
        /// Stores the context after clearing the token, so storage also loses the session token.
        /// </summary>
        public void ResetSessionToken()
        {
            // Loads the context when it is not cached yet, and stores the change.
            var context = (AuthorizationContext)AuthorizationContext;
            context.SessionToken = default;
            AuthorizationContext = context;
        }

        /// <summary>
        /// Succeeds only while comparand is still the cached instance.
        /// </summary>
        public bool TryRemoveContext(IAuthorizationContext comparand)
        {
            if (!ReferenceEquals(_authorizationContext, comparand))
                return false;
            RemoveContext();
            return true;
        }

        /// <summary>
        /// Clears memory first. If the removal fails, it is logged, and the next getter call
        /// restores the stored context.
        /// </summary>
        public void RemoveContext()
        {
            _authorizationContext = default;
            try
            {
                _persistentStorage.RemoveData(_userServiceConfig.AuthorizationContextStorageKey);
            }
            catch (Exception ex)
            {
                _logger.Log(LogLevel.Warn,
                    $"IPersistentStorage.RemoveData() failed trying to remove data in file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
            }
        }
    }
}
