using System;
using System.Globalization;
using System.IO;
using Core.Cache.V2.Exceptions;

namespace Core.Cache
{
    /// <summary>
    /// Keeps bodies as files in one directory, each with an expiry time beside it; an expired
    /// entry is not opened.
    /// </summary>
    public class CacheManagerV2
    {
        private readonly string _directory;

        public CacheManagerV2(string directory)
        {
            _directory = directory;
            Directory.CreateDirectory(directory);
        }

        public bool TryOpen(string hash, out Stream stream)
        {
            stream = null;
            var path = Path.Combine(_directory, hash);
            var expiryPath = path + ".expires";
            if (!File.Exists(path) || !File.Exists(expiryPath))
            {
                return false;
            }

            var expiresAt = new DateTime(long.Parse(File.ReadAllText(expiryPath), CultureInfo.InvariantCulture), DateTimeKind.Utc);
            if (expiresAt <= DateTime.UtcNow)
            {
                return false;
            }

            stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete);
            return true;
        }

        /// <summary>
        /// Stores the stream from its current position; fails with a CacheException when the
        /// entry cannot be written.
        /// </summary>
        public void Cache(string hash, Stream content, TimeSpan expiredIn)
        {
            var path = Path.Combine(_directory, hash);
            try
            {
                using (var file = File.Create(path + ".tmp"))
                {
                    content.CopyTo(file);
                }

                File.Move(path + ".tmp", path, true);
                File.WriteAllText(path + ".expires", (DateTime.UtcNow + expiredIn).Ticks.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new CacheException($"Unable to cache {hash}", e);
            }
        }
    }
}
