namespace UserService.Authentication
{
    /// <summary>
    /// Names of the device parameters an authentication context is filled with.
    /// </summary>
    public static class AuthenticationParameters
    {
        public const string OsName = nameof(OsName);
        public const string OsVersion = nameof(OsVersion);
        public const string DeviceGuid = nameof(DeviceGuid);
        public const string DeviceManufacturerName = nameof(DeviceManufacturerName);
        public const string DeviceModelName = nameof(DeviceModelName);
        public const string DeviceName = nameof(DeviceName);
        public const string IsWifiNetwork = nameof(IsWifiNetwork);
        public const string Carrier = nameof(Carrier);
        public const string OpenUdid = nameof(OpenUdid);
    }
}
