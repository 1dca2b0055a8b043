/*
 * Checks a stored download by opening it as a zip archive and reading every entry through. Corrupt
 * data then shows up as InvalidDataException, which is turned into false.
 */
using System.IO;
using System.IO.Compression;

namespace RemoteResources
{
    /// <summary>
    /// Accepts a downloaded file when it opens as a zip archive and every entry reads to its end.
    /// </summary>
    public class ZipRemoteResourceVerifier : IRemoteResourceVerifier
    {
        private readonly IRemoteResourceStorage _storage;

        public ZipRemoteResourceVerifier(IRemoteResourceStorage storage)
        {
            _storage = storage;
        }

        public bool Verify(IDownloadable resource)
        {
            try
            {
                using (var stream = _storage.OpenReadWrite(resource.FileName))
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        using (var entryStream = entry.Open())
                        {
                            // Only reading each entry's data to its end lets damaged compressed
                            // content throw. Opening the archive alone reads just its directory.
                            entryStream.CopyTo(Stream.Null);
                        }
                    }
                }

                return true;
            }
            catch (InvalidDataException)
            {
                // Only InvalidDataException becomes false. Other failures, such as I/O errors or a
                // missing storage file, reach the caller.
                return false;
            }
        }
    }
}
