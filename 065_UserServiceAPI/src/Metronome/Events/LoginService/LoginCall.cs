/*
 * Success event that LoginAsync publishes after a mobile login completes, carrying the URL, the
 * login token and the client information object passed in.
 */
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class LoginCall : UserServiceApiCallBase
    {
        public string LoginToken { get; }
        public ClientInformationRequestParameters ClientInformation { get; }

        public LoginCall(string url, string loginToken, ClientInformationRequestParameters clientInformation)
            : base(url)
        {
            LoginToken = loginToken;
            ClientInformation = clientInformation;
        }
    }
}
