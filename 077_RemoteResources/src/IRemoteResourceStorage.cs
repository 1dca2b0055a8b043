using System.IO;

namespace RemoteResources
{
    /// <summary>
    /// Where downloaded files are kept.
    /// </summary>
    public interface IRemoteResourceStorage
    {
        /// <summary>
        /// Opens the file for reading and writing, creating it when missing.
        /// </summary>
        Stream OpenReadWrite(string fileName);

        void DeleteFile(string fileName);

        /// <summary>
        /// Free bytes on the storage's disk.
        /// </summary>
        long GetAvailableSpace();
    }
}
