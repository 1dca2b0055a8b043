/*
 * Immutable event for a Facebook access-token connect call. The constructor hands url to
 * UserServiceApiCallBase and keeps the application name and token in get-only properties.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserConnectWithAccessTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }

        public string FacebookAccessToken { get; }

        public FacebookUserConnectWithAccessTokenCall(string url, string applicationName, string facebookAccessToken)
            : base(url)
        {
            ApplicationName = applicationName;
            FacebookAccessToken = facebookAccessToken;
        }
    }
}
