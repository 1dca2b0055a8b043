/*
 * Token error that ConsentServiceApi returns for code 10102; catching TokenException covers it,
 * and it forwards all five values upward.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class InvalidTokenException : TokenException
    {
        public InvalidTokenException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
