/*
 * Derives from TokenExpiredException, so catching that type or TokenException also catches it;
 * ConsentServiceApi returns it for code 10101.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class LoginTokenExpiredException : TokenExpiredException
    {
        public LoginTokenExpiredException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
