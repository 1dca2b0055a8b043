/*
 * Exception the mobile registration client returns for error code -186002; it passes every
 * argument unchanged to UserServiceApiException, which builds the message.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Standalone.Exceptions
{
    public class UserStatusInactiveException : UserServiceApiException
    {
        public UserStatusInactiveException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
