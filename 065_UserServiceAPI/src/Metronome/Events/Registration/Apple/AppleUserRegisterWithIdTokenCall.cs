/*
 * Event for an Apple register-with-ID-token call, holding the URL, the application name and the ID
 * token passed to the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.Apple
{
    public class AppleUserRegisterWithIdTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }
        public string IdToken { get; }

        public AppleUserRegisterWithIdTokenCall(string url, string applicationName, string idToken)
            : base(url)
        {
            ApplicationName = applicationName;
            IdToken = idToken;
        }
    }
}
