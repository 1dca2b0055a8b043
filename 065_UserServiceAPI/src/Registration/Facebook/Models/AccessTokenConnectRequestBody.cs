/*
 * Body for the v2 access-token connect call, holding the Facebook access token.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class AccessTokenConnectRequestBody
    {
        public string facebookAccessToken;
    }
}
