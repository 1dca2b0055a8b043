/*
 * Options for the download worker: how a file's size is found, chunked reading, cancelling reads
 * and the timeouts. The read timeout starts at 30 seconds and the HTTP timeout at 100.
 */
using System;

namespace RemoteResources
{
    /// <summary>
    /// How a file's size is found before it is downloaded.
    /// </summary>
    public enum ResourceSizeCheckPolicy
    {
        /// <summary>
        /// None is the enum's zero value, so new settings start with it.
        /// </summary>
        None,
        AlwaysMakeHeadRequest,
        TryLocalFallbackToHeadRequest,
        AlwaysUseLocalSize
    }

    public class DownloadWorkerSettings
    {
        public ResourceSizeCheckPolicy SizeCheckPolicy { get; set; }
        public bool ChunkedDownload { get; set; }
        public bool ForceCancelReadOnTokenCancel { get; set; }
        public bool SetReadTimeout { get; set; }
        public TimeSpan ReadTimeout { get; set; } = TimeSpan.FromSeconds(30);
        public TimeSpan HttpTimeout { get; set; } = TimeSpan.FromSeconds(100);
    }
}
