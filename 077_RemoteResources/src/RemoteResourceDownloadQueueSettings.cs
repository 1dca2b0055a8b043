namespace RemoteResources
{
    public class RemoteResourceDownloadQueueSettings
    {
        /// <summary>
        /// When set, a failed bundle leaves the queue and DownloadFailed is raised; otherwise it
        /// stays queued and the queue pauses for TimeoutAfterError milliseconds.
        /// </summary>
        public bool FailDownloadOnError { get; set; }
        public int TimeoutAfterError { get; set; }
        public bool CancelDownloadsInRestrictedMode { get; set; }
        public bool CancelDownloadsInLimitedMode { get; set; }
        public bool CancelActiveDownloadInLimitedMode { get; set; }
        public bool CancelActiveDownloadInLimitedModeCompat { get; set; }
    }
}
