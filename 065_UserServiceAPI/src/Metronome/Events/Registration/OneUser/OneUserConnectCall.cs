/*
 * Immutable event for a OneUser connect call. It holds the url in UserServiceApiCallBase and the
 * access token here.
 */
namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserConnectCall : UserServiceApiCallBase
    {
        public string AccessToken { get; }

        public OneUserConnectCall(string url, string accessToken)
            : base(url)
        {
            AccessToken = accessToken;
        }
    }
}
