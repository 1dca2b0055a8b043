/*
 * Token error subtype caught by handlers for TokenException; the constructor relays the method,
 * code, description, incident id and response unchanged.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class TokenDoesNotContainRequiredClaimsException : TokenException
    {
        public TokenDoesNotContainRequiredClaimsException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
