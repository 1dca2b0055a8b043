/*
 * Error type for code 10105 in ConsentServiceApi; it declares no members and relays every
 * constructor argument to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Login.ConsentService.Exceptions
{
    public class NotConfiguredParametersException : UserServiceApiException
    {
        public NotConfiguredParametersException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
