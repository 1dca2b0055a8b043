/*
 * ExternalUserRegistrationApiService's error mapping builds this for one error code. It adds no
 * members and forwards method name, code, description, incident id and response to
 * UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.External.Exceptions
{
    /// <summary>
    /// Special exception thrown on error code "-315011"
    /// </summary>
    public class RegistrationServiceException : UserServiceApiException
    {
        public RegistrationServiceException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
