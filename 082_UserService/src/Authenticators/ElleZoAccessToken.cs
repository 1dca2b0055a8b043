/*
 * Adds no members to Authenticator; its constructor hands the client type and access token to the
 * base.
 */
using UserService.API;

namespace UserService.Authenticators
{
    public class ElleZoAccessToken : Authenticator
    {
        public ElleZoAccessToken(string clientType, string accessToken) : base(clientType, accessToken)
        {
        }
    }
}
