/*
 * Keeps files by name under one directory, which the constructor creates, and reports the free
 * space on that directory's drive.
 */
using System.IO;

namespace RemoteResources
{
    /// <summary>
    /// Keeps downloaded files in one directory.
    /// </summary>
    public class RemoteResourceStorage : IRemoteResourceStorage
    {
        private readonly string _directory;

        public RemoteResourceStorage(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
        }

        public Stream OpenReadWrite(string fileName)
        {
            // OpenOrCreate returns an empty stream for a missing file instead of throwing. The
            // caller owns the stream and must dispose it.
            return new FileStream(Path.Combine(_directory, fileName), FileMode.OpenOrCreate, FileAccess.ReadWrite);
        }

        public void DeleteFile(string fileName)
        {
            // File.Delete does nothing when the file is already gone.
            File.Delete(Path.Combine(_directory, fileName));
        }

        public long GetAvailableSpace()
        {
            return new DriveInfo(Path.GetFullPath(_directory)).AvailableFreeSpace;
        }
    }
}
