/*
 * Windows login-tracking body: the shared fields come from commonParameters through the base copy
 * constructor, and udid is the only added field.
 */
namespace UserService.API.InstallationTrackingService.Models
{
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
    public class TrackWindowsLoginRequestBody : TrackLoginRequestBody
    {
        public string udid;

        public TrackWindowsLoginRequestBody()
        {
        }

        public TrackWindowsLoginRequestBody(string udid, TrackLoginRequestBody commonParameters) : base(commonParameters)
        {
            this.udid = udid;
        }
    }
#pragma warning restore IDE1006, CC0091
}
