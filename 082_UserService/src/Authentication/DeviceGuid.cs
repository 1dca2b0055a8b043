/*
 * Holds the device GUID string that DeviceGuidProvider stores and restores.
 */
namespace UserService.Authentication
{
    public class DeviceGuid
    {
        public string Value { get; set; }

        public DeviceGuid(string value)
        {
            Value = value;
        }
    }
}
