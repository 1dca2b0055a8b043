/*
 * A disposable file system that resolves special folder paths, exposes default asset and app
 * storages, and creates new ones for given paths.
 */
using System;

namespace Evtero.Storage
{
    public interface IFileSystem : IDisposable
    {
        String GetFolderPath(SpecialFolder folder);

        IFileStorage AssetStorage { get; }
        IFileStorage AppStorage { get; }

        IFileStorage CreateAssetStorage(String path);
        IFileStorage CreateAppStorage(String path);
    }
}
