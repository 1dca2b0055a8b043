/*
 * Internal request body that copies seven client fields from a ClientInformationRequestParameters
 * into itself; a null argument throws NullReferenceException.
 */
namespace UserService.API.Login.Models
{
    internal class WebRefreshRequestBody : ClientInformationRequestParameters
    {
        /// <summary>
        /// Copies field by field because it derives from the parameter type instead of wrapping it,
        /// so it serializes with the same field names.
        /// </summary>
        public WebRefreshRequestBody(ClientInformationRequestParameters parameters)
        {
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
