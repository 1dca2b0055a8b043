namespace RemoteResources
{
    /// <summary>
    /// One file of a bundle; it is downloaded once the stored bytes reach its known size.
    /// </summary>
    public class RemoteResource<TBundleId> : IDownloadable<TBundleId>, ICanClone<RemoteResource<TBundleId>>
    {
        public TBundleId BundleId { get; set; }
        public string Url { get; set; }
        public string FileName { get; set; }
        public int Size { get; set; }
        public int Offset { get; set; }

        public bool IsDownloaded => Size > 0 && Offset >= Size;

        public RemoteResource<TBundleId> Clone()
        {
            return (RemoteResource<TBundleId>)MemberwiseClone();
        }
    }
}
