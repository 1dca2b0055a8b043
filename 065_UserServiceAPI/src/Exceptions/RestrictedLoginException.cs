/*
 * Distinct catchable error type; apart from its name it matches UserServiceApiException, whose
 * constructor receives every argument.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class RestrictedLoginException : UserServiceApiException
    {
        public RestrictedLoginException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
