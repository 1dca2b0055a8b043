/*
 * Internal JSON body for the Apple register and connect requests.
 */
namespace UserService.API.Registration.Apple.Models
{
    internal class AppleSignInRegistrationRequestBody
    {
        public string identityToken;
    }
}
