/*
 * Authenticator subclass whose constructor passes the client type and access token unchanged to
 * its base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class AppleIdToken : Authenticator
    {
        public AppleIdToken(string clientType, string accessToken) : base(clientType, accessToken)
        {
        }
    }
}
