/*
 * Holds the current authorization context and answers whether someone is logged in, optionally
 * also checking the session token. Contexts are created from raw values or from an authenticator,
 * updated or removed against a comparand context, or have their session token reset.
 */
using UserService.API.Login.Models;

namespace UserService.Authorization
{
    public interface IAuthorizationContextProvider
    {
        IAuthorizationContext AuthorizationContext { get; }

        bool IsLoggedIn(bool validateSessionToken = false);
        bool IsLoggedIn(IAuthenticator authenticator, bool validateSessionToken = false);

        IAuthorizationContext CreateContext(int authenticatorHash, string clientType, Token sessionToken, Token refreshToken);
        IAuthorizationContext CreateContext(IAuthenticator authenticator, Token sessionToken, Token refreshToken);
        bool TryUpdateContext(IAuthorizationContext comparand, Token sessionToken, Token refreshToken);
        void ResetSessionToken();
        void RemoveContext();
        bool TryRemoveContext(IAuthorizationContext comparand);
    }
}
