/*
 * Immutable event for a OneUser connect-evaluation call. It carries the url via
 * UserServiceApiCallBase and the access token.
 */
namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserEvaluateConnectCall : UserServiceApiCallBase
    {
        public string AccessToken { get; }

        public OneUserEvaluateConnectCall(string url, string accessToken)
            : base(url)
        {
            AccessToken = accessToken;
        }
    }
}
