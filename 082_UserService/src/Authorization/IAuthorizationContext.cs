/*
 * Read view of a login session: authenticator hash, client type, and session and refresh tokens.
 */
using UserService.API.Login.Models;

namespace UserService.Authorization
{
    public interface IAuthorizationContext
    {
        int AuthenticatorHash { get; }
        string ClientType { get; set; }
        Token SessionToken { get; }
        Token RefreshToken { get; }
    }
}
