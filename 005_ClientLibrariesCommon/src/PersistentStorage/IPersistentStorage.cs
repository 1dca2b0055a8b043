/*
 * Contract for saving, loading and deleting values addressed by a string key.
 */
namespace ClientLibraries.Common.PersistentStorage
{
    public interface IPersistentStorage
    {
        void StoreData<T>(string key, T data);
        bool RestoreData<T>(string key, out T data);
        bool RemoveData(string key);
    }
}
