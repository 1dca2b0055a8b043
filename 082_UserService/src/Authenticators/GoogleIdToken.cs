/*
 * Authenticator subclass that only forwards the client type and access token to its base
 * constructor.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class GoogleIdToken : Authenticator
    {
        public GoogleIdToken(string clientType, string accessToken) : base(clientType, accessToken)
        {
        }
    }
}
