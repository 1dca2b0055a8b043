/*
 * Marker exception type with no state of its own, forwarding its five error values to
 * UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class MultiMergeException : UserServiceApiException
    {
        public MultiMergeException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
