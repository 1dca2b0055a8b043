/*
 * Android login-tracking body: the common fields are copied from commonParameters by the base copy
 * constructor, and an Android id and RAM value are added.
 */
namespace UserService.API.InstallationTrackingService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    public class TrackAndroidLoginRequestBody : TrackLoginRequestBody
    {
        public string androidId;
        /// <summary>
        /// Hides the inherited deviceRam. The constructor sets this field, while the base field
        /// keeps the value copied from commonParameters.
        /// </summary>
        public int deviceRam;

        public TrackAndroidLoginRequestBody()
        {
        }

        public TrackAndroidLoginRequestBody(string androidId, int deviceRam, TrackLoginRequestBody commonParameters) :
            base(commonParameters)
        {
            this.androidId = androidId;
            this.deviceRam = deviceRam;
        }
    }
}
