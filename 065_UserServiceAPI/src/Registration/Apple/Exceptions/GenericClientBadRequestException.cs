using Telrania.Http.Response;

namespace UserService.API.Registration.Apple.Exceptions
{
    /// <summary>
    /// This exception usually indicates some issue with one of the arguments.
    /// </summary>
    public class GenericClientBadRequestException : UserServiceApiException
    {
        /// <summary>
        /// Created for code "10100". It passes every field through to the base exception unchanged.
        /// </summary>
        public GenericClientBadRequestException(string methodName, string errorCode, string errorDescription, string incidentId, HttpResponse response)
            : base(methodName, errorCode, errorDescription, incidentId, response)
        {
        }
    }
}
