/*
 * Exists only to be caught by type; the constructor relays method name, error code, description,
 * incident id and HTTP response to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class MergeDeletedCredentialException : UserServiceApiException
    {
        public MergeDeletedCredentialException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
