/*
 * Contract for a string key-value store: get, set or remove one key, or clear all.
 */
namespace SecureStorage
{
    public interface ISecureStorage
    {
        string Get(string key);
        void Set(string key, string value);
        void Remove(string key);
        void Clear();
    }
}
