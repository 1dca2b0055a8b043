/*
 * Separate catchable type for this user service error; it holds nothing of its own and forwards
 * every constructor argument to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class CredentialAlreadyLinkedException : UserServiceApiException
    {
        public CredentialAlreadyLinkedException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
