using Telrania.Http.Response;

namespace UserService.API.Registration.Standalone.Exceptions
{
    /// <summary>
    /// Thrown in case of user credential not being found.
    /// </summary>
    public class UserCredentialDoesNotExist : UserServiceApiException
    {
        /// <summary>
        /// Raised for server code "-186003". This is the typed form of that code for callers.
        /// </summary>
        public UserCredentialDoesNotExist(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
