namespace RemoteResources
{
    /// <summary>
    /// Unlimited downloads everything; Limited only the bundles allowed in it; Restricted
    /// nothing.
    /// </summary>
    public enum DownloadMode
    {
        Unlimited,
        Limited,
        Restricted
    }
}
