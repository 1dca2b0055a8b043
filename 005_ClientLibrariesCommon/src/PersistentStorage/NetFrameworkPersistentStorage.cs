/*
 * Stores each key's value as a text file named after the key inside one directory, writing and
 * reading the file through the injected formatter.
 */
using System.IO;
using ClientLibraries.Common.PersistentStorage;
using Telrania.Serialization;

namespace ClientLibraries.Common.PersistentStorage
{
    public class NetFrameworkPersistentStorage : IPersistentStorage
    {
        private readonly string _persistentDataPath;
        private readonly IDtoFormatter _jsonSerializer;

        public NetFrameworkPersistentStorage(string persistentDataPath, IDtoFormatter jsonSerializer)
        {
            _persistentDataPath = persistentDataPath;
            _jsonSerializer = jsonSerializer;
        }

        public void StoreData<T>(string key, T data)
        {
            var filePath = FormatFilePath(key);
            var serialized = _jsonSerializer.Serialize(data);
            // Overwrites any earlier value for the key; the directory must already exist, or
            // File.WriteAllText throws.
            File.WriteAllText(filePath, serialized);
        }

        public bool RestoreData<T>(string key, out T data)
        {
            var filePath = FormatFilePath(key);
            if (!File.Exists(filePath))
            {
                // A missing file is the only case that returns false; a file that fails to
                // deserialize throws instead.
                data = default(T);
                return false;
            }

            var dataFromFile = File.ReadAllText(filePath);
            data = _jsonSerializer.Deserialize<T>(dataFromFile);
            return true;
        }

        public bool RemoveData(string key)
        {
            var filePath = FormatFilePath(key);
            if (!File.Exists(filePath))
            {
                return false;
            }

            File.Delete(filePath);
            return true;
        }

        private string FormatFilePath(string storageKey)
        {
            // Joins with "/" without trimming, so a path that already ends in "/" gives a double
            // slash.
            return _persistentDataPath + "/" + storageKey;
        }
    }
}
