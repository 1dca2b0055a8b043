/*
 * Internal JSON body holding only the external token for registration.
 */
namespace UserService.API.Registration.External.Models
{
    internal class ExternalUserRegistrationRequestBody
    {
        public string externalToken;
    }
}
