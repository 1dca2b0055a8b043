/*
 * Immutable event for deleting an Apple standalone credential. The url goes to
 * UserServiceApiCallBase, and client type name, guid, vendor id and advertiser id are kept as
 * get-only strings.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteAppleCredentialCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Guid { get; }

        public string IdForVendor { get; }

        public string IdForAdvertiser { get; }

        public StandaloneDeleteAppleCredentialCall(string url, string clientTypeName, string guid, string idForVendor, string idForAdvertiser)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Guid = guid;
            IdForVendor = idForVendor;
            IdForAdvertiser = idForAdvertiser;
        }
    }
}
