/*
 * Holds the application name that the Google sign-in connect strategy sends with both of its
 * service calls.
 */
namespace UserService.Registration.Google
{
    public class GoogleRegistrationModuleConfig
    {
        public string ApplicationName { get; set; }
    }
}
