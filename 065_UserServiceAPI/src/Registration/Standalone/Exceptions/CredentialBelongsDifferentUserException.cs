using Telrania.Http.Response;

namespace UserService.API.Registration.Standalone.Exceptions
{
    /// <summary>
    /// Thrown in case of given credential belonging to another user.
    /// </summary>
    public class CredentialBelongsDifferentUserException : UserServiceApiException
    {
        /// <summary>
        /// Raised for server code "-186006". The error code and incident id are kept for diagnosis.
        /// </summary>
        public CredentialBelongsDifferentUserException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
