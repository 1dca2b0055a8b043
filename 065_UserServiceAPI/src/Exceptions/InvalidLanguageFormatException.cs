/*
 * Catchable subtype of UserServiceApiException that stores nothing itself; all error details are
 * held by the base through the forwarded constructor arguments.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class InvalidLanguageFormatException : UserServiceApiException
    {
        public InvalidLanguageFormatException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
