/*
 * Exception subtype told apart only by type; the base constructor receives and holds every value
 * given to this one.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UserDoesNotExistException : UserServiceApiException
    {
        public UserDoesNotExistException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
