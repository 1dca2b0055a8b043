/*
 * Result parsed by the registration and refresh calls: a login token, a first-registration flag
 * and an installation token.
 */
namespace UserService.API.Registration.Models
{
    public class RegistrationResponse
    {
#pragma warning disable 649
        public string loginToken;
        public bool firstRegistration;
        public string installationToken;
#pragma warning restore 649

    }
}
