/*
 * Mutable record of one login (authenticator hash, client type, session and refresh tokens) that
 * the context providers cache and store.
 */
using UserService.API.Login.Models;

namespace UserService.Authorization
{
    public class AuthorizationContext : IAuthorizationContext
    {
        public int AuthenticatorHash { get; set; }
        public string ClientType { get; set; }
        public Token SessionToken { get; set; }
        public Token RefreshToken { get; set; }
    }
}
