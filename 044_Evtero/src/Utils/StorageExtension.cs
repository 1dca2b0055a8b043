using Evtero.Storage;
using Evtero.Zip;

namespace Evtero.Utils {
    /// <summary>
    /// Extension methods for <see cref="IStorage"/>.
    /// </summary>
    public static class StorageExtension {
        /// <summary>
        /// Opens file as <see cref="ZipArchive"/>.
        /// </summary>
        /// <param name="storage">The storage, containing zip file.</param>
        /// <param name="zipName">ZIP file name.</param>
        /// <param name="caseSensitive">Determines whether zip file lookup should be case sensitive.</param>
        /// <returns>A <see cref="ZipArchive"/> instance, of null if storage is null.</returns>
        public static ZipArchive CreateZipArchive(this IStorage storage, string zipName, bool caseSensitive = false) {
            // The archive owns a new stream source, which takes its own reference on the storage.
            if (storage != null) {
                return new ZipArchive(new StorageStreamSource(storage, zipName), caseSensitive);
            }

            return null;
        }
    }
}
