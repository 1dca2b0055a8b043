/*
 * Authenticator subclass whose constructor takes its second argument as an access token and
 * forwards it, with the client type, to the base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class FacebookSignedRequest : Authenticator
    {
        public FacebookSignedRequest(string clientType, string accessToken) : base(clientType, accessToken)
        {
        }
    }
}
