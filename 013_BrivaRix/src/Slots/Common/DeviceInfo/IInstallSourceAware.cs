namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// Which store installed the app ("null" where none did).
    /// </summary>
    public interface IInstallSourceAware
    {
        string GetInstallSource();
    }
}
