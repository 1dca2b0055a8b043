/*
 * Consent-specific error type that ConsentServiceApi returns for code 10111; it holds no data of
 * its own and forwards five values.
 */
using Telrania.Http.Response;

namespace UserService.API.Login.ConsentService.Exceptions
{
    public class AgeOutOfRangeException : UserServiceApiException
    {
        public AgeOutOfRangeException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
