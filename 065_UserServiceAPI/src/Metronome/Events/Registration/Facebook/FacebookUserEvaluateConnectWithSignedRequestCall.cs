/*
 * Event for a Facebook evaluate-connect-with-signed-request call, holding the URL, the application
 * name and the signed request passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserEvaluateConnectWithSignedRequestCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string FacebookSignedRequest { get; }

        public FacebookUserEvaluateConnectWithSignedRequestCall(string url, string applicationName, string facebookSignedRequest)
            : base(url)
        {
            ApplicationName = applicationName;
            FacebookSignedRequest = facebookSignedRequest;
        }
    }
}
