/*
 * Refresh request body made of the refresh token plus a field-by-field copy of the caller's client
 * information. A null parameters argument throws NullReferenceException, so RefreshAsync validates
 * it before construction.
 */
namespace UserService.API.Login.Models
{
    internal class RefreshRequestBody : ClientInformationRequestParameters
    {
        //ReSharper disable once InconsistentNaming
        public string refreshToken;

        public RefreshRequestBody(string refreshToken, ClientInformationRequestParameters parameters)
        {
            this.refreshToken = refreshToken;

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
