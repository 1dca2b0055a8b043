/*
 * Type that ConsentServiceApi returns for code 10999; it adds nothing and forwards the five error
 * values to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnhandledException : UserServiceApiException
    {
        public UnhandledException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
