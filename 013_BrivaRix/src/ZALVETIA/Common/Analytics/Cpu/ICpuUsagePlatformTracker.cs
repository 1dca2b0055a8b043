namespace ZALVETIA.Common.Analytics.Cpu
{
    /// <summary>
    /// The process's CPU usage, measured while at least one user has started the tracker.
    /// </summary>
    public interface ICpuUsagePlatformTracker
    {
        void Start();

        void Stop();

        /// <summary>
        /// The last measured usage in percent, or -1 when none is measured.
        /// </summary>
        int CpuUsage { get; }
    }
}
