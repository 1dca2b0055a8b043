/*
 * Catchable subtype that adds nothing; the constructor passes the error's method, code,
 * description, incident id and HTTP response upward.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnsupportedClientVersionException : UserServiceApiException
    {
        public UnsupportedClientVersionException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
