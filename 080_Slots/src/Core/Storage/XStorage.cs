using System.IO;

namespace Core.Storage
{
    /// <summary>
    /// The storage of the device's file system.
    /// </summary>
    public class XStorage : IStorage
    {
        public IDirectory OpenDirectory(string path) => new XDirectory(path);

        private sealed class XDirectory : IDirectory
        {
            public XDirectory(string path)
            {
                Path = path;
            }

            public string Path { get; }

            public bool Exists => Directory.Exists(Path);

            public void Create() => Directory.CreateDirectory(Path);

            public IDirectory Subdirectory(string name) => new XDirectory(System.IO.Path.Combine(Path, name));

            public IFile File(string name) => new XFile(System.IO.Path.Combine(Path, name));
        }

        private sealed class XFile : IFile
        {
            public XFile(string path)
            {
                Path = path;
            }

            public string Path { get; }

            public bool Exists => System.IO.File.Exists(Path);

            /// <summary>
            /// Writing makes the file's folder where it is missing and replaces what the file held.
            /// </summary>
            public Stream Open(XFileMode mode)
            {
                if (mode == XFileMode.Read)
                {
                    return System.IO.File.OpenRead(Path);
                }

                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                return System.IO.File.Create(Path);
            }
        }
    }
}
