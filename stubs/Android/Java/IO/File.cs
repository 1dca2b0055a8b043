// Stand-in for java.io.File: a path on the host's file system.
using Android.Runtime;

namespace Java.IO
{
    [Register("java/io/File", DoNotGenerateAcw = true)]
    public class File : Java.Lang.Object
    {
        readonly string path;

        public File(string pathname) { path = pathname; }

        public string Path => path;
        /// <summary>
        /// GetFullPath also folds "." and ".." segments, which Java's getAbsolutePath leaves in
        /// place.
        /// </summary>
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public bool Exists() => System.IO.File.Exists(path) || System.IO.Directory.Exists(path);
        public override string ToString() => path;
    }
}
