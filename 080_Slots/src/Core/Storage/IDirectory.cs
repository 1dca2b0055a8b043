namespace Core.Storage
{
    /// <summary>
    /// A folder of the device's storage.
    /// </summary>
    public interface IDirectory
    {
        string Path { get; }

        bool Exists { get; }

        void Create();

        IDirectory Subdirectory(string name);

        IFile File(string name);
    }
}
