/*
 * Immutable event for deleting an Android standalone credential. The url goes to
 * UserServiceApiCallBase, and client type name, guid, Android id and advertiser id are stored as
 * get-only strings in constructor order.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteAndroidCredentialCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Guid { get; }

        public string AndroidId { get; }

        public string IdForAdvertiser { get; }

        public StandaloneDeleteAndroidCredentialCall(string url, string clientTypeName, string guid, string androidId, string idForAdvertiser)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Guid = guid;
            AndroidId = androidId;
            IdForAdvertiser = idForAdvertiser;
        }
    }
}
