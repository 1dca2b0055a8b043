/*
 * Web login-tracking body. It does not derive from TrackLoginRequestBody and carries only seven of
 * its fields, with no device or advertiser data.
 */
namespace UserService.API.InstallationTrackingService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    public class TrackWebLoginRequestBody
    {
        public string link;
        public string linkType;
        public string clientType;
        public string guid;
        public string osVersion;
        public string osName;
        public string clientTime;
    }
}
