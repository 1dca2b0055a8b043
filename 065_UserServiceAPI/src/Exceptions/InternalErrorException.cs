/*
 * Marker subclass of UserServiceApiException with no extra members; its constructor forwards the
 * five error values to the base unchanged.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class InternalErrorException : UserServiceApiException
    {
        public InternalErrorException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
