/*
 * Immutable event for a Google ID-token registration call. It stores the url in
 * UserServiceApiCallBase and the application name and token locally.
 */
namespace UserService.API.Metronome.Events.Registration.Google
{
    public class GoogleUserRegisterWithIdTokenCall : UserServiceApiCallBase
    {
        public string ApplicationName { get; }

        public string IdToken { get; }

        public GoogleUserRegisterWithIdTokenCall(string url, string applicationName, string idToken)
            : base(url)
        {
            ApplicationName = applicationName;
            IdToken = idToken;
        }
    }
}
