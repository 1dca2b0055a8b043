/*
 * Event for an Apple connect-with-ID-token call, holding the URL, the application name and the ID
 * token passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Apple
{
    public class AppleUserConnectWithIdTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string IdToken { get; }

        public AppleUserConnectWithIdTokenCall(string url, string applicationName, string idToken)
            : base(url)
        {
            ApplicationName = applicationName;
            IdToken = idToken;
        }
    }
}
