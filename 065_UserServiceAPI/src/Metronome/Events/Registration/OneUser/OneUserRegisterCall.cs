/*
 * Immutable event for a OneUser registration call. It holds the url through UserServiceApiCallBase
 * and the access token.
 */
namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserRegisterCall : UserServiceApiCallBase
    {
        public string AccessToken { get; }

        public OneUserRegisterCall(string url, string accessToken)
            : base(url)
        {
            AccessToken = accessToken;
        }
    }
}
