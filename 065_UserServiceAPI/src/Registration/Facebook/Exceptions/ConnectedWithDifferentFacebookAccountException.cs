/*
 * Exception for error code 10104 from FacebookUserRegistrationServiceApi; the constructor passes
 * method name, code, description, incident id and HTTP response unchanged to
 * UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Facebook.Exceptions
{
    public class ConnectedWithDifferentFacebookAccountException : UserServiceApiException
    {
        public ConnectedWithDifferentFacebookAccountException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
