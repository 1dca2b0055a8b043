/*
 * iOS login-tracking body built from the common parameters plus a vendor id and RAM value. As in
 * the Android body, its deviceRam hides the inherited field of the same name.
 */
namespace UserService.API.InstallationTrackingService.Models
{
    public class TrackIOSLoginRequestBody : TrackLoginRequestBody
    {
        public string idForVendor;
        public int deviceRam;

        public TrackIOSLoginRequestBody()
        {
        }

        public TrackIOSLoginRequestBody(string idForVendor, int deviceRam, TrackLoginRequestBody commonParameters) :
            base(commonParameters)
        {
            this.idForVendor = idForVendor;
            this.deviceRam = deviceRam;
        }
    }
}
