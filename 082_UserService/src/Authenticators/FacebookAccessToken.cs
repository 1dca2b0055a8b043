/*
 * Thin Authenticator subclass: both constructor arguments, the client type and the access token,
 * go straight to the base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class FacebookAccessToken : Authenticator
    {
        public FacebookAccessToken(string clientType, string accessToken) : base(clientType, accessToken)
        {
        }
    }
}
