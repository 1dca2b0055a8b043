namespace RemoteResources
{
    /// <summary>
    /// A file to download: where it comes from, where it is stored and how much of it is stored.
    /// Size 0 means the size is not yet known.
    /// </summary>
    public interface IDownloadable
    {
        string Url { get; }
        string FileName { get; }
        int Size { get; set; }
        int Offset { get; set; }
        bool IsDownloaded { get; }
    }

    /// <summary>
    /// A downloadable file that belongs to a bundle.
    /// </summary>
    public interface IDownloadable<TBundleId> : IDownloadable
    {
        TBundleId BundleId { get; }
    }
}
