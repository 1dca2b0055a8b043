/*
 * Holds the login token from a registration and the first-registration flag, which callers pass to
 * consent handling and return from login. Both values are fixed at construction.
 */
namespace UserService.Login.LoginOverRegistration.Registration
{
    public class RegistrationResult
    {
        public string LoginToken { get; }
        public bool IsFirstRegistration { get; }

        public RegistrationResult(string loginToken, bool isFirstRegistration)
        {
            LoginToken = loginToken;
            IsFirstRegistration = isFirstRegistration;
        }
    }
}
