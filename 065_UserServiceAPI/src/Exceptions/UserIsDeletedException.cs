using Telrania.Http.Response;

namespace UserService.API.Exceptions
{
    /// <summary>
    /// Server error returned for a user who was deleted.
    /// </summary>
    public class UserIsDeletedException : UserServiceApiException
    {
        public UserIsDeletedException(string methodName, string errorCode, string errorDescription, string incidentId,
            HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
