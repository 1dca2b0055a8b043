using Telrania.Http.Response;

using UserService.API.Exceptions.Token;

namespace UserService.API.Registration.Apple.Exceptions
{
    /// <summary>
    /// Indicates that the token could not be verified.
    /// </summary>
    public class TokenMalformedException : TokenException
    {
        /// <summary>
        /// Created for code "20100". It derives from TokenException, so handlers that catch
        /// TokenException also receive it.
        /// </summary>
        public TokenMalformedException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
