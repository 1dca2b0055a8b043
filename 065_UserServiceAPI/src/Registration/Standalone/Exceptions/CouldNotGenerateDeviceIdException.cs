/*
 * Exception the mobile registration client returns when the service answers with error code
 * -186005; it passes every argument unchanged to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.Standalone.Exceptions
{
    public class CouldNotGenerateDeviceIdException : UserServiceApiException
    {
        public CouldNotGenerateDeviceIdException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
