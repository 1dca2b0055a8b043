/*
 * TokenException subtype with no members of its own; any catch of TokenException or
 * UserServiceApiException also catches it.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class LoginTokenGeneratingException : TokenException
    {
        public LoginTokenGeneratingException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
