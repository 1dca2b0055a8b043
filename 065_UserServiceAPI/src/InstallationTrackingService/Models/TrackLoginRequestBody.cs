/*
 * Holds the login-tracking fields shared by the iOS, Android and Windows bodies, using lowercase
 * public fields that match the server's names. The copy constructor lets each derived body start
 * from one shared instance.
 */
namespace UserService.API.InstallationTrackingService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    public class TrackLoginRequestBody
    {
        public string idForAdvertiser;
        public string link;
        public string linkType;
        public string clientType;
        public string guid;
        public string deviceManufacturerName;
        public string deviceModelName;
        public string deviceName;
        public int deviceRam;
        public string osVersion;
        public string osName;
        public string carrier;
        public string appsflyerId;
        public string ouid;
        public string clientTime;
        /// <summary>
        /// Nullable, so the flag can be left unset instead of being forced to false.
        /// </summary>
        public bool? wifi;

        public TrackLoginRequestBody()
        {
        }

        /// <summary>
        /// Shallow copy of all sixteen fields. Strings are immutable and wifi is a value type, so
        /// the copy shares nothing mutable with clone. A null clone throws NullReferenceException
        /// on the first read.
        /// </summary>
        public TrackLoginRequestBody(TrackLoginRequestBody clone)
        {
            this.idForAdvertiser = clone.idForAdvertiser;
            this.link = clone.link;
            this.linkType = clone.linkType;
            this.clientType = clone.clientType;
            this.guid = clone.guid;
            this.deviceManufacturerName = clone.deviceManufacturerName;
            this.deviceModelName = clone.deviceModelName;
            this.deviceName = clone.deviceName;
            this.deviceRam = clone.deviceRam;
            this.osVersion = clone.osVersion;
            this.osName = clone.osName;
            this.carrier = clone.carrier;
            this.appsflyerId = clone.appsflyerId;
            this.ouid = clone.ouid;
            this.clientTime = clone.clientTime;
            this.wifi = clone.wifi;
        }
    }
}
