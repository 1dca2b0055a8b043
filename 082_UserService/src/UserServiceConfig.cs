/*
 * Immutable settings that name the storage keys for the authorization context and the persistent
 * device Guid, and the header that carries the session token.
 */
namespace UserService
{
    public class UserServiceConfig
    {
        public string AuthorizationContextStorageKey { get; }

        public string DeviceGuidPersistentStorageKey { get; }

        public string SessionTokenHeader { get; }

        public UserServiceConfig(string authorizationContextStorageKey,
            string deviceGuidPersistentStorageKey,
            string sessionTokenHeader)
        {
            AuthorizationContextStorageKey = authorizationContextStorageKey;
            DeviceGuidPersistentStorageKey = deviceGuidPersistentStorageKey;
            SessionTokenHeader = sessionTokenHeader;
        }
    }
}
