/*
 * Gives callers a distinct type to catch for this error; it adds no state and hands all five
 * values to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class ConnectToItselfException : UserServiceApiException
    {
        public ConnectToItselfException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
