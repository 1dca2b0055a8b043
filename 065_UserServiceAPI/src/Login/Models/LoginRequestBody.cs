/*
 * Login request body made of the login token plus a field-by-field copy of the caller's client
 * information. The parameters argument must be non-null, and LoginServiceApi validates it before
 * construction.
 */
namespace UserService.API.Login.Models
{
    internal class LoginRequestBody : ClientInformationRequestParameters
    {
        //ReSharper disable once InconsistentNaming
        public string loginToken;

        public LoginRequestBody(string loginToken, ClientInformationRequestParameters parameters)
        {
            this.loginToken = loginToken;

            clientLanguage = parameters.clientLanguage;
            clientType = parameters.clientType;
            clientVersion = parameters.clientVersion;
            timeZone = parameters.timeZone;
            containerType = parameters.containerType;
            platformType = parameters.platformType;
            marketType = parameters.marketType;
        }
    }
}
