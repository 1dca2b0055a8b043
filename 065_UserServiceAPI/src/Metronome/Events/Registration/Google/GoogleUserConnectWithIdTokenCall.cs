/*
 * Immutable event for a Google connect call with an ID token. It carries the url through
 * UserServiceApiCallBase plus the application name and token.
 */
namespace UserService.API.Metronome.Events.Registration.Google
{
    public class GoogleUserConnectWithIdTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }

        public string IdToken { get; }

        public GoogleUserConnectWithIdTokenCall(string url, string applicationName, string idToken)
            : base(url)
        {
            ApplicationName = applicationName;
            IdToken = idToken;
        }
    }
}
