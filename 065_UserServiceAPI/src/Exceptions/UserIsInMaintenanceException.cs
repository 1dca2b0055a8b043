/*
 * Carries a support token alongside the usual error data. The token is fixed at construction
 * through a get-only property, and the remaining values pass to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UserIsInMaintenanceException : UserServiceApiException
    {
        public string SupportToken { get; }

        public UserIsInMaintenanceException(string methodName, string errorCode, string errorDescription,
            string incidentId, string supportToken, HttpResponse response) : base(methodName, errorCode,
            errorDescription, incidentId, response)
        {
            SupportToken = supportToken;
        }
    }
}
