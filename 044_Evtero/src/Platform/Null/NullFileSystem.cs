/*
 * File system rooted at the options' current directory: the asset, fonts and app storage folders
 * all map there, and other folders map to an empty path. It holds references on its own asset and
 * app storages for its lifetime and releases them on dispose; storages returned by the Create
 * methods are not referenced here.
 */
using Evtero.Storage;
using System.IO;
using Evtero.Utils;
using Evtero.TtfFont;

namespace Evtero.Platform.Null {
    public class NullFileSystem : Disposable, IFileSystem {
        private readonly string _currentDirectory;
        private readonly IFileStorage _assetStorage;
        private readonly IFileStorage _appStorage;

        public NullFileSystem(NullPlatformOptions options) {
            _currentDirectory = options.CurrentDirectory;
            _assetStorage = new FileStorage(_currentDirectory);
            _assetStorage.AddReference();
            // CreateAppStorage combines an empty path with the AppStorage folder, so app storage
            // shares the asset root; it needs _currentDirectory to be set first.
            _appStorage = CreateAppStorage(string.Empty);
            _appStorage.AddReference();

        }

        public string GetFolderPath(SpecialFolder folder) {
            switch (folder) {
                case SpecialFolder.Asset: return _currentDirectory;
                case SpecialFolder.Fonts: return _currentDirectory;
                case SpecialFolder.AppStorage: return _currentDirectory;
                default: return "";
            }
        }

        public IFileStorage AssetStorage => _assetStorage;

        public IFileStorage AppStorage => _appStorage;

        public IFileStorage CreateAssetStorage(string path)
        => new FileStorage(global::System.IO.Path.Combine(_currentDirectory, path));

        public IFileStorage CreateAppStorage(string path)
        => new FileStorage(global::System.IO.Path.Combine(GetFolderPath(SpecialFolder.AppStorage), path));

        protected override void Dispose(bool disposing) {
            if (!disposing) {
                return;
            }
            _assetStorage.Release();
            _appStorage.Release();
        }
    }
}
