using System;

namespace ContentSystem
{
    /// <summary>
    /// Content node keys are folder paths relative to the storage root, with '/' between folders
    /// and no leading or trailing slash.
    /// </summary>
    public static class PathUtils
    {
        /// <summary>
        /// The part of the longer path past the shorter one, whichever is given first, without
        /// leading or trailing separators; e.g. ("/a/b/c/", "/a") and ("/a", "/a/b/c") both give "b/c"
        /// (an archive's folders end in one), and a path with itself gives "". A path outside the
        /// other is returned as it is.
        /// </summary>
        public static string GetSubPath(string path, string other)
        {
            var longer = path.Length >= other.Length ? path : other;
            var shorter = ReferenceEquals(longer, path) ? other : path;

            if (!NormalizeSlashes(longer).StartsWith(NormalizeSlashes(shorter).TrimEnd('/'), StringComparison.Ordinal))
                return longer;

            return longer.Substring(shorter.Length).Trim('/', '\\');
        }

        public static string NormalizeSlashes(string path)
        {
            return path.Replace('\\', '/');
        }

        /// <summary>
        /// The folder of a file path as a node key: "a/b/file.png" gives "a/b", "file.png" gives "".
        /// </summary>
        public static string GetFolderPath(string path)
        {
            var normalized = NormalizeSlashes(path);
            var index = normalized.LastIndexOf('/');

            return index < 0 ? string.Empty : normalized.Substring(0, index).Trim('/');
        }
    }
}
