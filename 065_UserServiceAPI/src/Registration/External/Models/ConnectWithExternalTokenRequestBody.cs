/*
 * JSON body holding only the external token for the v2 connect request.
 */
namespace UserService.API.Registration.External.Models
{
    class ConnectWithExternalTokenRequestBody
    {
        public string externalToken;
    }
}
