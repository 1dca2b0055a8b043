/*
 * Exception for error code 10105 from FacebookUserRegistrationServiceApi; it passes method name,
 * code, description, incident id and response unchanged to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Facebook.Exceptions
{
    public class UserDataInconsistencyException : UserServiceApiException
    {
        public UserDataInconsistencyException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
