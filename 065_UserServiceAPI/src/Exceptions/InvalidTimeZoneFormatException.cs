/*
 * Subclass with no members of its own, so it differs from UserServiceApiException only by type;
 * its arguments pass straight to the base.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class InvalidTimeZoneFormatException : UserServiceApiException
    {
        public InvalidTimeZoneFormatException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
