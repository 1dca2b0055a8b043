/*
 * Wraps a consent DTO from the consent service in a read-only model, copying its consent type,
 * parameter metadata, resource ID and declined resource ID once in the constructor.
 */
using UserService.API.Login.ConsentService.Models;

namespace UserService.Login.Consents.Models
{
    public class Consent
    {
        public string DeclinedResourceID { get; }
        public string ResourceID { get; }
        public ConsentParameterMetadata[] ConsentParametersMetadata { get; }
        public string ConsentType { get; } //what actual consent
        
        public Consent(ConsentDto consentDto)
        {
            ConsentType = consentDto.consent;
            ConsentParametersMetadata = consentDto.parameters;
            ResourceID = consentDto.resourceId;
            DeclinedResourceID = consentDto.declinedResourceId;
        }
    }
}
