/*
 * Event for an external register-with-token call, holding the URL and the external token passed to
 * the constructor.
 */
namespace UserService.API.Metronome.Events.Registration.External
{
    public class ExternalUserRegisterWithExternalTokenCall : UserServiceApiCallBase
    {
        public string ExternalToken { get; }

        public ExternalUserRegisterWithExternalTokenCall(string url, string externalToken)
            : base(url)
        {
            ExternalToken = externalToken;
        }
    }
}
