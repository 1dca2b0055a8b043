/*
 * Gives this error its own type for catch clauses; construction simply hands the method name,
 * code, description, incident id and response upward.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class InvalidRequestParametersException : UserServiceApiException
    {
        public InvalidRequestParametersException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
