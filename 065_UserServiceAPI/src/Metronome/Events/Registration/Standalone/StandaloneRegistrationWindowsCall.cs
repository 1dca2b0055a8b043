/*
 * Immutable event for a standalone Windows registration call. Unlike the Windows deletion event it
 * has no udid; beside the url it carries only client type name, guid, advertiser id and
 * installation token.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationWindowsCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Guid { get; }

        public string IdForAdvertiser { get; }

        public string InstallationToken { get; }

        public StandaloneRegistrationWindowsCall(string url, string clientTypeName, string guid, string idForAdvertiser, string installationToken)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Guid = guid;
            IdForAdvertiser = idForAdvertiser;
            InstallationToken = installationToken;
        }
    }
}
