namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// Whether this run is the first of the installation: no run before it stored the application
    /// version. Each run stores the version it runs.
    /// </summary>
    public class VersionUpdateStatus
    {
        public const string ApplicationVersionKey = "application_version";

        public VersionUpdateStatus(IKeyValueStorage storage, string applicationVersion)
        {
            NewInstall = !storage.Contains(ApplicationVersionKey);
            storage.Put(ApplicationVersionKey, applicationVersion);
        }

        public bool NewInstall { get; }
    }
}
