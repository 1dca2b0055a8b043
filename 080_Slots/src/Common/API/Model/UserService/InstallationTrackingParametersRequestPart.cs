namespace Slots.Common.API.Model.UserService
{
    /// <summary>
    /// The device's identifiers in a request that tracks the installation.
    /// </summary>
    public class InstallationTrackingParametersRequestPart
    {
        public string macAddress;
        public string udid;
        public string guid;
        public string androidId;
        public string advertiserId;
    }
}
