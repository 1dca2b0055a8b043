/*
 * Non-abstract TokenException subtype from which LoginTokenExpiredException derives; catching it
 * covers both types, and it forwards all arguments.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class TokenExpiredException : TokenException
    {
        public TokenExpiredException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
