namespace ZALVETIA.Common.Analytics.Telemetry.Core
{
    /// <summary>
    /// A telemetry provider that takes a sample when told, if the config turned it on.
    /// </summary>
    public interface ITelemetryDataController
    {
        bool IsEnabled { get; }

        void CollectData();
    }
}
