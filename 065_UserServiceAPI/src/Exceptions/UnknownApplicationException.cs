/*
 * Separate catchable type for this server error, with no state of its own; every constructor
 * argument is handed to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnknownApplicationException : UserServiceApiException
    {
        public UnknownApplicationException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
