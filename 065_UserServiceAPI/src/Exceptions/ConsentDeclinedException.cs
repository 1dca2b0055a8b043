/*
 * Carries a declined-consent error plus the server's support token. ConsentServiceApi builds it
 * for code 10108, and WithConsentData can attach the declined consent afterwards.
 */
using Telrania.Http.Response;
using UserService.API.Login.ConsentService.Models;

namespace UserService.API.Exceptions
{
    public class ConsentDeclinedException : UserServiceApiException
    {
        public string SupportToken { get; }
        /// <summary>
        /// Both stay null until WithConsentData sets them.
        /// </summary>
        public string ConsentType { get; internal set; }
        public string DeclinedResourceID { get; internal set; }

        public ConsentDeclinedException(string methodName, string errorCode, string errorDescription, string incidentId,
            string supportToken, HttpResponse response) : base(methodName, errorCode, errorDescription, incidentId,
            response)
        {
            SupportToken = supportToken;
        }
    }

    public static class ConsentDeclinedExceptionExtensions
    {
        /// <summary>
        /// Copies consent and declinedResourceId onto the same exception and returns it, so it can
        /// be used inline in a throw; a null DTO throws NullReferenceException.
        /// </summary>
        public static ConsentDeclinedException WithConsentData(this ConsentDeclinedException exception,
            ConsentDto consentDto)
        {
            exception.ConsentType = consentDto.consent;
            exception.DeclinedResourceID = consentDto.declinedResourceId;
            return exception;
        }
    }
}
