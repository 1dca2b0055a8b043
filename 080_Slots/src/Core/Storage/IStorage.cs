namespace Core.Storage
{
    /// <summary>
    /// The device's storage, folder by folder.
    /// </summary>
    public interface IStorage
    {
        IDirectory OpenDirectory(string path);
    }
}
