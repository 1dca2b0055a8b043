/*
 * Exception for error code 20100 from FacebookUserRegistrationServiceApi; the constructor passes
 * method name, code, description, incident id and response unchanged to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Facebook.Exceptions
{
    public class RetryableFacebookErrorException : UserServiceApiException
    {
        public RetryableFacebookErrorException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
