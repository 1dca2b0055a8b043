/*
 * Exception for a coded user service error. It keeps the method name, error code, description and
 * incident id as properties and builds its message from them plus the HTTP status.
 */
using Telrania.Http.Response;
using Melretix.Api.Exceptions;

namespace UserService.API
{
    public class UserServiceApiException : ApiResponseException
    {
        public string MethodName { get; }

        public string ErrorCode { get; }

        public string ErrorDescription { get; }

        public string IncidentId { get; }

        public UserServiceApiException(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response) 
            : base(response, GetErrorMessage(methodName, errorCode, errorDescription, incidentId, response))
        {
            MethodName = methodName;
            ErrorCode = errorCode;
            ErrorDescription = errorDescription;
            IncidentId = incidentId;
        }

        private static string GetErrorMessage(string methodName, string errorCode, string errorDescription,
            string incidentId, HttpResponse response)
        {
            // Example: status 404, RegistrationAppleAsync and code -186003 give "API response
            // status code: 404 endpoint method name: RegistrationAppleAsync, error code: -186003,
            // ..."; the response must not be null, because StatusCode is read while the base
            // constructor's arguments are built.
            return $"API response status code: {response.StatusCode} endpoint method name: {methodName}, error code: {errorCode}, error description: {errorDescription}, incident id: {incidentId}";
        }
    }
}
