/*
 * Another TokenException subtype with no extra state, told apart only by type; it passes all five
 * error values to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class TokenUntrustedClientException : TokenException
    {
        public TokenUntrustedClientException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
