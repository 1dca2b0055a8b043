/*
 * Exception that the installation-token client raises for the code
 * missing_installation_token_claims; it only forwards its arguments to the base exception.
 */
using Telrania.Http.Response;

namespace UserService.API.Registration.InstallationToken.Exceptions
{
    public class MissingRequiredClaimsInstallationTokenException : UserServiceApiException
    {
        public MissingRequiredClaimsInstallationTokenException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response) { }
    }
}
