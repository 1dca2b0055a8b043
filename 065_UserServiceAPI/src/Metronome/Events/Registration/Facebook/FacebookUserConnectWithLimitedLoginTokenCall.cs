/*
 * Immutable event for a Facebook connect call made with a limited-login token. The url goes to
 * UserServiceApiCallBase, and the application name and token stay in get-only properties.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserConnectWithLimitedLoginTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }

        public string LimitedLoginToken { get; }

        public FacebookUserConnectWithLimitedLoginTokenCall(string url, string applicationName, string limitedLoginToken)
            : base(url)
        {
            ApplicationName = applicationName;
            LimitedLoginToken = limitedLoginToken;
        }
    }
}
