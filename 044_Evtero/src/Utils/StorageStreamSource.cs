/*
 * Adapts a storage plus an entry name into a stream source, where each OpenStream call asks the
 * storage to open that entry again. It adds a reference to the storage when built and releases it
 * on dispose.
 */
using Evtero.Storage;
using System.IO;

namespace Evtero.Utils {
    /// <summary>
    /// <see cref="IStreamSource"/> for reading data from storage files.
    /// </summary>
    public class StorageStreamSource : Disposable, IStreamSource {
        private readonly IStorage _storage;
        private readonly string _name;

        public StorageStreamSource(IStorage storage, string name) {
            _storage = storage;
            _storage.AddReference();
            
            _name = name;
        }

        public Stream OpenStream() {
            return _storage.OpenStream(_name);
        }

        protected override void Dispose(bool disposing) {
            if (disposing) {
                _storage.Release();
            }
        }
    }
}
