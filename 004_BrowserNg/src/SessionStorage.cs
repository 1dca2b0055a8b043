/*
 * Stores sessions as files in the application's isolated user store. The constructor opens that
 * store and creates the storagePath directory; the base class gets storagePath and the formatter.
 * Each overridden method maps straight to one store call: create, open, check existence or delete
 * a file at the given path.
 */
using System.IO;
using System.IO.IsolatedStorage;
using Telrania.Serialization;
using XLog;

namespace Browser.Ng
{
    public class SessionStorage<TSession> : SessionStorageBase<TSession> where TSession : class, ISession
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(SessionStorage<TSession>));
          private readonly IsolatedStorageFile _storage;
        public SessionStorage(string storagePath, IDtoFormatter formatter) : base(storagePath, formatter)
        {
            // The user store is scoped to this application, so sessions are not visible to other
            // apps.
            _storage = IsolatedStorageFile.GetUserStoreForApplication();
            _storage.CreateDirectory(storagePath);
        }

        protected override Stream CreateFileStream(string path)
        {
            Log.Info("Creating file stream for path: " + path);
            // The created file replaces any existing file at the same path.
            return _storage.CreateFile(path);
        }

        protected override Stream OpenFileStream(string path)
        {
            Log.Info("Opening file stream for path: " + path);
            // FileMode.Open throws if the file does not exist; SessionExists lets callers check
            // first.
            return _storage.OpenFile(path, FileMode.Open);
        }

        protected override bool SessionExists(string path)
        {
            return _storage.FileExists(path);
        }

        protected override void RemoveSession(string path)
        {
            Log.Info("Removing session for path: " + path);
            _storage.DeleteFile(path);
        }
    }
}
