using System.IO;
using System.Net.Http;
using System.Threading.Tasks;

namespace Core.Cache
{
    /// <summary>
    /// Keeps downloaded bodies as files in one directory, one file per hash, with no expiry.
    /// </summary>
    public class CacheManager
    {
        private readonly string _directory;

        public CacheManager(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
        }

        public string CreateHash(string uri)
        {
            return Utils.MD5Core.GetHashString(uri);
        }

        /// <summary>
        /// A stream on the cached body, or null when there is none.
        /// </summary>
        public Stream Open(string hash)
        {
            var path = Path.Combine(_directory, hash);
            return File.Exists(path) ? new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete) : null;
        }

        /// <summary>
        /// Writes to a temporary file first, so a partly written body is never opened.
        /// </summary>
        public async Task Store(HttpContent content, string hash)
        {
            var path = Path.Combine(_directory, hash);
            var tempPath = path + ".tmp";
            using (var file = File.Create(tempPath))
            {
                await content.CopyToAsync(file).ConfigureAwait(false);
            }

            File.Move(tempPath, path, true);
        }
    }
}
