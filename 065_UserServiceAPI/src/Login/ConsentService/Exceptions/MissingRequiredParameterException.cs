/*
 * Distinct type that ConsentServiceApi returns for error code 10104, with no state of its own; the
 * base constructor receives all five arguments unchanged.
 */
using Telrania.Http.Response;

namespace UserService.API.Login.ConsentService.Exceptions
{
    public class MissingRequiredParameterException : UserServiceApiException
    {
        public MissingRequiredParameterException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
