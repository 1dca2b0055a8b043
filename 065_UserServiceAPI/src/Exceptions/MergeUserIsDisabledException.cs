/*
 * Catch this type to handle the error specifically; it adds nothing and delegates all stored
 * details to the base constructor.
 */
using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    public class MergeUserIsDisabledException : UserServiceApiException
    {
        public MergeUserIsDisabledException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
        }
    }
}
