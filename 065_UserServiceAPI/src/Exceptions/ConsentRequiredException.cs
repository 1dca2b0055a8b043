/*
 * Distinct type for one user service error, built by ConsentServiceApi for code 10109; it forwards
 * all five values to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class ConsentRequiredException : UserServiceApiException
    {
        public ConsentRequiredException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
