/*
 * Holds the application name that the Facebook strategies send with each registration service
 * call.
 */
namespace UserService.Registration.Facebook
{
    public class FacebookRegistrationModuleConfig
    {
        public string ApplicationName { get; set; }
    }
}
