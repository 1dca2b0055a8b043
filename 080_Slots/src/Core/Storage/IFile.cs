using System.IO;

namespace Core.Storage
{
    /// <summary>
    /// A file of the device's storage.
    /// </summary>
    public interface IFile
    {
        string Path { get; }

        bool Exists { get; }

        Stream Open(XFileMode mode);
    }
}
