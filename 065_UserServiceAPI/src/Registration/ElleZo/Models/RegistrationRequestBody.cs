/*
 * Request body holding the access token that RegisterAsync posts to the registration endpoint.
 */
namespace UserService.API.Registration.ElleZo.Models
{
    internal class RegistrationRequestBody
    {
#pragma warning disable 649
        public string accessToken;
#pragma warning restore 649
    }
}
