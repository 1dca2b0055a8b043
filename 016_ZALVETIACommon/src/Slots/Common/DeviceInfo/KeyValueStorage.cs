/*
 * Keeps each value as JSON text in the secure storage under its key, and reads it back into the
 * type asked for, falling back to the caller's default.
 */
using Newtonsoft.Json;
using SecureStorage;

namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The device's key-value storage over its secure storage: each value is kept as JSON text.
    /// </summary>
    public class KeyValueStorage : IKeyValueStorage
    {
        private readonly ISecureStorage _storage;

        public KeyValueStorage(ISecureStorage storage)
        {
            _storage = storage;
        }

        public bool Contains(string key)
        {
            // Put(key, null) stores the text "null", so the key then counts as present.
            return _storage.Get(key) != null;
        }

        public void Put<T>(string key, T value)
        {
            _storage.Set(key, JsonConvert.SerializeObject(value));
        }

        public T Get<T>(string key, T defaultValue)
        {
            string text = _storage.Get(key);
            if (text == null)
            {
                return defaultValue;
            }
            // Text that is not valid JSON for T, such as a word read as an int, yields the default
            // rather than an exception.
            try
            {
                return JsonConvert.DeserializeObject<T>(text);
            }
            catch (JsonException)
            {
                return defaultValue;
            }
        }
    }
}
