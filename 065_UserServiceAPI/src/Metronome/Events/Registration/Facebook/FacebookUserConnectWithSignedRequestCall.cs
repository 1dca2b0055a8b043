/*
 * Event for a Facebook connect-with-signed-request call, holding the URL, the application name and
 * the signed request passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserConnectWithSignedRequestCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string FacebookSignedRequest { get; }

        public FacebookUserConnectWithSignedRequestCall(string url, string applicationName, string facebookSignedRequest)
            : base(url)
        {
            ApplicationName = applicationName;
            FacebookSignedRequest = facebookSignedRequest;
        }
    }
}
