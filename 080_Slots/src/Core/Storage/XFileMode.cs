namespace Core.Storage
{
    /// <summary>
    /// How a stored file is opened: to read it, or to write it anew.
    /// </summary>
    public enum XFileMode
    {
        Read,
        Write
    }
}
