/*
 * Success event that LoginWebAsync publishes after a web login completes, carrying the URL, the
 * login token and the client information object passed in.
 */
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class LoginWebCall : UserServiceApiCallBase
    {
        public string LoginToken { get; }
        public ClientInformationRequestParameters ClientInformation { get; }

        public LoginWebCall(string url, string loginToken, ClientInformationRequestParameters clientInformation)
            : base(url)
        {
            LoginToken = loginToken;
            ClientInformation = clientInformation;
        }
    }
}
