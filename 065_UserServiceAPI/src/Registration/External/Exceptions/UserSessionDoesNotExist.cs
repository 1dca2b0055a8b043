/*
 * ExternalUserRegistrationApiService maps error code "-315008" to this type. It adds nothing and
 * forwards all five constructor arguments to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.External.Exceptions
{
    /// <summary>
    /// Indicates that the user session doesn't exist
    /// </summary>
    public class UserSessionDoesNotExist : UserServiceApiException
    {
        public UserSessionDoesNotExist(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
