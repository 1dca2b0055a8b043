/*
 * Immutable event for deleting a Windows standalone credential, with the url held by
 * UserServiceApiCallBase. Unlike the Android and Apple deletion events, udid comes before guid in
 * the constructor, so callers must pass arguments in that order.
 */
namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteWindowsCredentialCall : UserServiceApiCallBase
    {
        public string ClientTypeName { get; }

        public string Udid { get; }

        public string Guid { get; }

        public string IdForAdvertiser { get; }

        public StandaloneDeleteWindowsCredentialCall(string url, string clientTypeName, string udid, string guid, string idForAdvertiser)
            : base(url)
        {
            ClientTypeName = clientTypeName;
            Udid = udid;
            Guid = guid;
            IdForAdvertiser = idForAdvertiser;
        }
    }
}
