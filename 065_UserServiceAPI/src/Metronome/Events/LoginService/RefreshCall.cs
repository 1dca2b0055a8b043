/*
 * Success event that RefreshAsync publishes after a mobile refresh completes, carrying the URL,
 * the refresh token and the client information object passed in.
 */
using UserService.API.Login.Models;

namespace UserService.API.Metronome.Events.LoginService
{
    public class RefreshCall : UserServiceApiCallBase
    {
        public string RefreshToken { get; }
        public ClientInformationRequestParameters ClientInformation { get; }

        public RefreshCall(string url, string refreshToken, ClientInformationRequestParameters clientInformation)
            : base(url)
        {
            RefreshToken = refreshToken;
            ClientInformation = clientInformation;
        }
    }
}
