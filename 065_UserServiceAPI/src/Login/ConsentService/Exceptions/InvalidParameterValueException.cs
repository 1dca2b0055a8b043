/*
 * Created by ConsentServiceApi for code 10106; it stores nothing itself and passes method, code,
 * description, incident id and response upward.
 */
using Telrania.Http.Response;

namespace UserService.API.Login.ConsentService.Exceptions
{
    public class InvalidParameterValueException : UserServiceApiException
    {
        public InvalidParameterValueException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
