/*
 * Server user record: ids for the user and session, one credential's type and value, and the list
 * of active credential types.
 */
namespace UserService.API.Login.Models
{
    public class UserResponse
    {
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
        public string userId;
        public string sessionId;
        public string credentialType;
        public string credentialValue;
        public string[] activeCredentialTypes;
#pragma warning restore IDE1006, CC0091
    }
}
