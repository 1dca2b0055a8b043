/*
 * Event for a Facebook evaluate-connect-with-access-token call, holding the URL, the application
 * name and the access token passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserEvaluateConnectWithAccessTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string FacebookAccessToken { get; }

        public FacebookUserEvaluateConnectWithAccessTokenCall(string url, string applicationName, string facebookAccessToken)
            : base(url)
        {
            ApplicationName = applicationName;
            FacebookAccessToken = facebookAccessToken;
        }
    }
}
