/*
 * Body for the openid registration call, holding the limited-login token.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class LimitedLoginRegistrationRequestBody
    {
        public string facebookOpenIdToken;
    }
}
