/*
 * Event for a Facebook evaluate-connect-with-limited-login-token call, holding the URL, the
 * application name and the limited login token passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserEvaluateConnectWithLimitedLoginTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string LimitedLoginToken { get; }

        public FacebookUserEvaluateConnectWithLimitedLoginTokenCall(string url, string applicationName, string limitedLoginToken)
            : base(url)
        {
            ApplicationName = applicationName;
            LimitedLoginToken = limitedLoginToken;
        }
    }
}
