/*
 * Exception that the Google registration client raises for error code 10200; it only forwards its
 * arguments to the base exception.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Google.Exceptions
{
    public class ConnectedWithDifferentGoogleAccountException : UserServiceApiException
    {
        public ConnectedWithDifferentGoogleAccountException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response) { }
    }
}
