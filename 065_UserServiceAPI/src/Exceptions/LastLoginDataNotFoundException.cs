/*
 * Lets callers tell this error apart by type alone; it forwards every constructor value to
 * UserServiceApiException and keeps nothing else.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class LastLoginDataNotFoundException : UserServiceApiException
    {
        public LastLoginDataNotFoundException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
