namespace RemoteResources
{
    public class RemoteResourceDownloaderSettings
    {
        /// <summary>
        /// Downloads of a file that fails verification before the bundle fails.
        /// </summary>
        public int NumberOfConsequentDownloadRetries { get; set; } = 3;

        public bool ThrowOnResourceVerifyError { get; set; }
    }
}
