/*
 * Immutable event for a standalone Apple registration call. The url goes to
 * UserServiceApiCallBase, and the client type name, guid, vendor id, advertiser id and
 * installation token are kept as get-only strings in constructor order.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationAppleCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Guid { get; }

        public string IdForVendor { get; }

        public string IdForAdvertiser { get; }

        public string InstallationToken { get; }

        public StandaloneRegistrationAppleCall(string url, string clientTypeName, string guid, string idForVendor, string idForAdvertiser, string installationToken)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Guid = guid;
            IdForVendor = idForVendor;
            IdForAdvertiser = idForAdvertiser;
            InstallationToken = installationToken;
        }
    }
}
