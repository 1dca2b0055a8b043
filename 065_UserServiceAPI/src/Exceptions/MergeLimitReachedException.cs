/*
 * Type-only specialization of UserServiceApiException; it declares no fields and passes its five
 * arguments on to the base unchanged.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class MergeLimitReachedException : UserServiceApiException
    {
        public MergeLimitReachedException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
