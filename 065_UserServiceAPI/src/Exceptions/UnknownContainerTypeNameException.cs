/*
 * Marker subclass of UserServiceApiException; it declares no members and forwards method name,
 * code, description, incident id and response.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnknownContainerTypeNameException : UserServiceApiException
    {
        public UnknownContainerTypeNameException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
