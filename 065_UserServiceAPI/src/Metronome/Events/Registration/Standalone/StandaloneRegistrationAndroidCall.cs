/*
 * Immutable event for a standalone Android registration call. The url goes to
 * UserServiceApiCallBase, and the client type name, guid, Android id, advertiser id and
 * installation token are stored as get-only strings, assigned in constructor order.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationAndroidCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Guid { get; }

        public string AndroidId { get; }

        public string IdForAdvertiser { get; }

        public string InstallationToken { get; }

        public StandaloneRegistrationAndroidCall(string url, string clientTypeName, string guid, string androidId, string idForAdvertiser, string installationToken)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Guid = guid;
            AndroidId = androidId;
            IdForAdvertiser = idForAdvertiser;
            InstallationToken = installationToken;
        }
    }
}
