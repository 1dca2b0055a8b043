/*
 * Differs from its base only by type, which lets callers catch this error alone; the five
 * constructor values go straight to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnknownClientTypeException : UserServiceApiException
    {
        public UnknownClientTypeException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
