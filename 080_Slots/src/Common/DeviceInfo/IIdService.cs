using Slots.Common.API.Model.UserService;

namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The device's identifiers, as the sign-in and install tracking send them.
    /// </summary>
    public interface IIdService
    {
        void InitializeAuthRequest(InstallationTrackingParametersRequestPart request);

        string GetUdid();

        string GetNativeUdid();
    }
}
