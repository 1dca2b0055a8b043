/*
 * Distinct type for this user error; it keeps no data itself and forwards all five values to the
 * base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UserBlockedException : UserServiceApiException
    {
        public UserBlockedException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
