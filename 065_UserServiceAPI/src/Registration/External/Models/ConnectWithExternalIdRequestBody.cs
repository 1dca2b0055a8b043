/*
 * JSON body holding only the external id for the unversioned connect request.
 */
namespace UserService.API.Registration.External.Models
{
    class ConnectWithExternalIdRequestBody
    {
        public string externalId;
    }
}
