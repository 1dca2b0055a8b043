/*
 * Separate exception type for one server error; it carries no extra data beyond what the base
 * constructor receives and stores.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class LinkingDeletedCredentialException : UserServiceApiException
    {
        public LinkingDeletedCredentialException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
