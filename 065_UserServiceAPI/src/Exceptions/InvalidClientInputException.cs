/*
 * Distinct type that ConsentServiceApi returns for error code 10100; it adds no state and forwards
 * all five values to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class InvalidClientInputException : UserServiceApiException
    {
        public InvalidClientInputException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
