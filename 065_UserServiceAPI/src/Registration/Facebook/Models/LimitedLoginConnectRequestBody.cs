/*
 * Body for the v2 openid connect call, holding the limited-login token.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class LimitedLoginConnectRequestBody
    {
        public string facebookOpenIdToken;
    }
}
