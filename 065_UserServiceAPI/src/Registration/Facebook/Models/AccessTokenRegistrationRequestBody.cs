/*
 * Body for the access-token registration call, holding the Facebook access token.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class AccessTokenRegistrationRequestBody
    {
        public string facebookAccessToken;
    }

}
