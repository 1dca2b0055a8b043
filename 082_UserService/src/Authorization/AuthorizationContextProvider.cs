/*
 * Loads the authorization context lazily on first read, falls back to an older stored shape with
 * plain string tokens, and clears the session token on every load. Later writes replace the cached
 * instance and store it under one configured key. Update and removal compare the caller's context
 * to the cached instance by reference, so a caller holding a replaced context changes nothing.
 * IsLoggedIn reads only the cached field and never triggers the load.
 */
using System;
using ClientLibraries.Common.Logger;
using ClientLibraries.Common.PersistentStorage;
using Telrania.Serialization;
using UserService.API.Login.Models;

namespace UserService.Authorization
{
    /// <summary>
    /// Holds one authorization context in memory, mirrored to persistent storage. Writes through
    /// CreateContext, TryUpdateContext and the remove methods are serialized by _locker, as is the
    /// getter's load from storage; ResetSessionToken takes no lock.
    /// </summary>
    public class AuthorizationContextProvider : IAuthorizationContextProvider
    {
        private readonly IPersistentStorage _persistentStorage;
        private readonly UserServiceConfig _userServiceConfig;
        private readonly ILogger _logger;
        /// <summary>
        /// Null before the first getter call and after a removal.
        /// </summary>
        private AuthorizationContext _authorizationContext;
        private readonly object _locker = new object();

        public AuthorizationContextProvider(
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
                // Unlocked fast path; the check repeats inside the lock because another thread may
                // have finished the load while this one waited.
                if (_authorizationContext != default)
                    return _authorizationContext;
                lock (_locker)
                {
                    if (_authorizationContext != default)
                        return _authorizationContext;
                    try
                    {
                        // A DtoFormatterException is taken as data in the older shape and retried
                        // through the obsolete mapping; any other error is logged and the load
                        // goes on with an empty context.
                        _persistentStorage.RestoreData(_userServiceConfig.AuthorizationContextStorageKey,
                            out _authorizationContext);
                    }
                    catch (DtoFormatterException)
                    {
                        try
                        {
                            // A failure here is logged too, so a store that neither shape can read
                            // also ends in an empty context.
                            MapObsoleteAuthorizationContextToAuthorizationContext();
                        }
                        catch (Exception ex)
                        {
                            _logger.Log(LogLevel.Warn,
                                $"IPersistentStorage.RestoreData() failed trying to restore data from file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(LogLevel.Warn,
                            $"IPersistentStorage.RestoreData() failed trying to restore data from file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
                    }

                    // The empty context is cached but not written to storage; with no session
                    // token value it counts as logged out.
                    if (_authorizationContext == default)
                    {
                        _authorizationContext = new AuthorizationContext();
                    }
                    else
                    {
                        // This change is made in memory only, so storage keeps the old session
                        // token. Until a new session token is set, IsLoggedIn returns false, and
                        // AuthorizationFacade would request a refresh.
                        _authorizationContext.SessionToken = default; // Always renew SessionToken on client init
                    }

                    return _authorizationContext;
                }
            }
            // Callers in this class hold _locker here. The cache is updated before the write, so a
            // failed write is only logged and memory and storage differ until the next successful
            // store.
            private set
            {
                // The cast means only AuthorizationContext instances are accepted; any other
                // IAuthorizationContext throws InvalidCastException.
                _authorizationContext = (AuthorizationContext)value;
                try
                {
                    _persistentStorage.StoreData(_userServiceConfig.AuthorizationContextStorageKey,
                        _authorizationContext);
                }
                catch (Exception ex)
                {
                    _logger.Log(LogLevel.Warn,
                        $"IPersistentStorage.StoreData() failed trying to store data in file '{_userServiceConfig.AuthorizationContextStorageKey}'. Error: {ex.Message}");
                }
            }
        }

        /// <summary>
        /// Reads the same key as the older shape and wraps each string token in a Token expiring at
        /// DateTime.MaxValue, because that shape has no expiry. A null result leaves the field
        /// unchanged, so the getter then creates an empty context.
        /// </summary>
        private void MapObsoleteAuthorizationContextToAuthorizationContext()
        {
            _persistentStorage.RestoreData(_userServiceConfig.AuthorizationContextStorageKey,
                out ObsoleteAuthorizationContext oac);
            if (oac != null)
                _authorizationContext = new AuthorizationContext
                {
                    AuthenticatorHash = oac.AuthenticatorHash,
                    ClientType = oac.ClientType,
                    SessionToken = new Token(oac.SessionToken, DateTime.MaxValue),
                    RefreshToken = new Token(oac.RefreshToken, DateTime.MaxValue)
                };
        }

        /// <summary>
        /// Example: before any load the field is null, so the result is false. With
        /// validateSessionToken, a token with a value must also report IsValid.
        /// </summary>
        public bool IsLoggedIn(bool validateSessionToken = false)
        {
            var sessionToken = _authorizationContext?.SessionToken;
            return !string.IsNullOrEmpty(sessionToken?.Value) && (!validateSessionToken || sessionToken.IsValid);
        }

        /// <summary>
        /// When the first check passes, the field is already set, so the getter returns the cached
        /// context without loading.
        /// </summary>
        public bool IsLoggedIn(IAuthenticator authenticator, bool validateSessionToken = false)
        {
            return IsLoggedIn(validateSessionToken) &&
                   AuthorizationContext.AuthenticatorHash == authenticator.GetPersistentHash();
        }

        /// <summary>
        /// The returned instance is the comparand that later TryUpdateContext or TryRemoveContext
        /// calls must pass.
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
            lock (_locker)
                AuthorizationContext = context;
            return context;
        }

        public IAuthorizationContext CreateContext(IAuthenticator authenticator, Token sessionToken, Token refreshToken)
        {
            return CreateContext(authenticator.GetPersistentHash(), authenticator.ClientType, sessionToken, refreshToken);
        }

        /// <summary>
        /// Compare-and-swap by reference: the update succeeds only while comparand is still the
        /// cached instance. Hash and client type are copied from comparand, and only the tokens
        /// change.
        /// </summary>
        public bool TryUpdateContext(IAuthorizationContext comparand, Token sessionToken, Token refreshToken)
        {
            // Built before taking the lock; comparand is only read.
            var updated = new AuthorizationContext
            {
                AuthenticatorHash = comparand.AuthenticatorHash,
                ClientType = comparand.ClientType,
                SessionToken = sessionToken,
                RefreshToken = refreshToken
            };

            lock (_locker)
            {
                if (!ReferenceEquals(_authorizationContext, comparand))
                    return false;
                AuthorizationContext = updated;
                return true;
            }
        }

        /// <summary>
        /// Changes the cached instance in place, without the lock and without a store, so the
        /// stored copy keeps its session token.
        /// </summary>
        public void ResetSessionToken()
        {
            // Loads the context when it is not cached yet.
            ((AuthorizationContext)AuthorizationContext).SessionToken = default;
        }

        public void RemoveContext()
        {
            lock (_locker)
                RemoveContextInternal();
        }

        /// <summary>
        /// Returns false when the context was replaced or removed after the caller read it.
        /// </summary>
        public bool TryRemoveContext(IAuthorizationContext comparand)
        {
            lock (_locker)
            {
                if (!ReferenceEquals(_authorizationContext, comparand))
                    return false;
                RemoveContextInternal();
                return true;
            }
        }

        /// <summary>
        /// Clears the cache before removing storage. If the removal fails, it is logged, and the
        /// next getter call restores the stored copy.
        /// </summary>
        private void RemoveContextInternal()
        {
            _authorizationContext = null;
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
