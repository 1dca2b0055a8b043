/*
 * Returned by ConsentServiceApi for error code 10110; it is a distinct type with no extra members
 * and forwards all arguments to UserServiceApiException.
 */
using Telrania.Http.Response;

namespace UserService.API.Login.ConsentService.Exceptions
{
    public class ConsentAlreadyExistsException : UserServiceApiException
    {
        public ConsentAlreadyExistsException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
