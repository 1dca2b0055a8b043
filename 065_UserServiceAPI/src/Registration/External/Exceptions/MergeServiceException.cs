using Telrania.Http.Response;

namespace UserService.API.Registration.External.Exceptions
{
    /// <summary>
    /// Indicates that the merge service returned some error message.
    /// </summary>
    public class MergeServiceException : UserServiceApiException
    {
        /// <summary>
        /// Created for code "-315010". It carries the method name, the code, the message, the
        /// incident id and the raw response.
        /// </summary>
        public MergeServiceException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
