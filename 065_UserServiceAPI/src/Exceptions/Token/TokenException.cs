/*
 * Abstract base for the token errors that derive from it, so one catch handles them all; it cannot
 * be thrown directly and only forwards arguments.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public abstract class TokenException : UserServiceApiException
    {
        public TokenException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
