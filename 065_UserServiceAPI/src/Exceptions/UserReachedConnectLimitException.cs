/*
 * Separate catchable type for this error, holding no state beyond what its base constructor
 * receives from the forwarded arguments.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UserReachedConnectLimitException : UserServiceApiException
    {
        public UserReachedConnectLimitException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
