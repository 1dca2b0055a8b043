/*
 * Token error subtype, so a catch of TokenException or UserServiceApiException also catches it; it
 * adds no state of its own.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions.Token
{
    public class InstallationTokenGeneratingException : TokenException
    {
        public InstallationTokenGeneratingException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
