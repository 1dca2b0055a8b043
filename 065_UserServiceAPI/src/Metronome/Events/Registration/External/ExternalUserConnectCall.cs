/*
 * Event for an external user connect call, holding the URL and the external ID.
 */
namespace UserService.API.Metronome.Events.Registration.External
{
    public class ExternalUserConnectCall : UserServiceApiCallBase
    {
        public string ExternalId { get; }

        public ExternalUserConnectCall(string url, string externalId)
            : base(url)
        {
            ExternalId = externalId;
        }
    }
}
