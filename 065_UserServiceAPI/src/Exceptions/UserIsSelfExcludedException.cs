/*
 * Extends the base error with a support token that only the constructor can set; method, code,
 * description, incident id and response go to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UserIsSelfExcludedException : UserServiceApiException
    {
        public string SupportToken { get; }

        public UserIsSelfExcludedException(string methodName, string errorCode, string errorDescription,
            string incidentId, string supportToken, HttpResponse response) : base(methodName, errorCode,
            errorDescription, incidentId, response)
        {
            SupportToken = supportToken;
        }
    }
}
