/*
 * Implements the base settings' Load and Save with Newtonsoft.Json on a single file. The whole
 * dictionary of bundles and their files is read back or written out in one piece.
 */
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace RemoteResources
{
    /// <summary>
    /// Keeps the download state in one JSON file.
    /// </summary>
    public class FileRemoteResourceSettings<TBundleId, TResource> : RemoteResourceSettings<TBundleId, TResource>
        where TResource : IDownloadable<TBundleId>, ICanClone<TResource>
    {
        private readonly string _path;

        public FileRemoteResourceSettings(string path)
        {
            _path = path;
        }

        protected override Dictionary<TBundleId, List<TResource>> Load(Dictionary<TBundleId, List<TResource>> defaultValue)
        {
            // The default passed in is returned only when the file does not exist; an existing
            // file is used as it stands.
            return File.Exists(_path)
                ? JsonConvert.DeserializeObject<Dictionary<TBundleId, List<TResource>>>(File.ReadAllText(_path))
                : defaultValue;
        }

        protected override void Save(Dictionary<TBundleId, List<TResource>> value)
        {
            // WriteAllText replaces the file's whole content.
            File.WriteAllText(_path, JsonConvert.SerializeObject(value));
        }
    }
}
