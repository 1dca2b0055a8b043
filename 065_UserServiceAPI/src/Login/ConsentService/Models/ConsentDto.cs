/*
 * Describes one consent entry from the server, including its parameter names and types.
 * WithConsentData copies consent and declinedResourceId from it into a ConsentDeclinedException.
 */
namespace UserService.API.Login.ConsentService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    public class ConsentDto
    {
        public string consent;
        public string status;
        public int priority;
        public ConsentParameterMetadata[] parameters;
        public int versionId;
        public string resourceId;
        public string declinedResourceId;
    }

    public class ConsentParameterMetadata
    {
        public string name;
        public string type;
    }
}
