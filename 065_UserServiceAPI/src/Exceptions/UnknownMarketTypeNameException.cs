/*
 * Lets a catch clause pick out this error by type; construction only relays its five arguments to
 * the base class.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class UnknownMarketTypeNameException : UserServiceApiException
    {
        public UnknownMarketTypeNameException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
