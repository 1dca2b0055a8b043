namespace RemoteResources
{
    public interface IRemoteResourceVerifier
    {
        /// <summary>
        /// Whether the downloaded file is whole and usable.
        /// </summary>
        bool Verify(IDownloadable resource);
    }
}
