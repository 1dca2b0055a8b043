/*
 * Holds the application name that both Apple sign-in strategies pass in each registration service
 * call.
 */
namespace UserService.Registration.Apple
{
    public class AppleRegistrationModuleConfig
    {
        public string ApplicationName { get; set; }
    }
}
