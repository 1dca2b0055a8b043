/*
 * Body for the signed-request registration call, holding the signed request.
 */
namespace UserService.API.Registration.Facebook.Models
{
    internal class SignedRequestRegistrationRequestBody
    {
        public string facebookSignedRequest;
    }
}
