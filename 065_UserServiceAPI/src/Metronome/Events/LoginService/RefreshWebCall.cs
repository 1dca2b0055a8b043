/*
 * Success event that RefreshWebAsync publishes. It holds only the URL and client information
 * because web refresh takes no token argument.
 */
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class RefreshWebCall : UserServiceApiCallBase
    {
        public ClientInformationRequestParameters ClientInformation { get; }

        public RefreshWebCall(string url, ClientInformationRequestParameters clientInformation)
            : base(url)
        {
            ClientInformation = clientInformation;
        }
    }
}
