/*
 * Event for a Facebook register-with-limited-login-token call, holding the URL, the application
 * name and the limited login token passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserRegisterWithLimitedLoginTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string LimitedLoginToken { get; }

        public FacebookUserRegisterWithLimitedLoginTokenCall(string url, string applicationName, string limitedLoginToken)
            : base(url)
        {
            ApplicationName = applicationName;
            LimitedLoginToken = limitedLoginToken;
        }
    }
}
