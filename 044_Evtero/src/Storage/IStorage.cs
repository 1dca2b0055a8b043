/*
 * A storage of named streams that open synchronously or as a Task, with path helpers, entry
 * listing, and file and directory creation or deletion.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Storage
{
    public interface IStorage : IDisposable
    {
        Stream OpenStream(String name);
        Task<Stream> OpenStreamAsync(String name);
        /// <summary>
        /// Inside this namespace, FileAccess resolves to the project's own enum rather than
        /// System.IO's, because types in the enclosing namespace take precedence over using
        /// directives. FileMode still comes from System.IO.
        /// </summary>
        Stream OpenStream(String name, FileAccess fileAccess, FileMode fileMode);
        Task<Stream> OpenStreamAsync(String name, FileAccess fileAccess, FileMode fileMode);
        Boolean StreamExists(String name);

        String GetDirectoryName(String path);
        String GetFileName(String path);
        String CombinePath(String path1, String path2);

        StorageEntry[] GetEntries();
        StorageEntry[] GetEntries(SearchOption option);

        void DeleteFile(String name);

        void CreateDirectory(String name);
        void DeleteDirectory(String name);
    }
}
