/*
 * Lets callers catch this error on its own; the constructor only passes method, code, description,
 * incident id and response to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class DataCenterMismatchException : UserServiceApiException
    {
        public DataCenterMismatchException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
