using System;

namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// The user's settings on this device (sound on or off, the device's generated id, and any
    /// value a feature keeps), kept in the device's key-value storage.
    /// </summary>
    public class UserSettings
    {
        private const string SoundsEnabledKey = "SoundsEnabled";
        private const string GuidKey = "Guid";

        private readonly IKeyValueStorage _storage;

        public UserSettings(IKeyValueStorage storage)
        {
            _storage = storage;
        }

        /// <summary>
        /// Raised with the new value when the sound setting changes.
        /// </summary>
        public event Action<bool> SoundsEnabledChanged;

        public bool SoundsEnabled
        {
            get => _storage.Get(SoundsEnabledKey, true);
            set
            {
                if (SoundsEnabled == value && _storage.Contains(SoundsEnabledKey))
                {
                    return;
                }
                _storage.Put(SoundsEnabledKey, value);
                SoundsEnabledChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// The id generated for this installation; null until one is set.
        /// </summary>
        public string Guid
        {
            get => _storage.Get<string>(GuidKey, null);
            set => _storage.Put(GuidKey, value);
        }

        public void Put<T>(string key, T value)
        {
            _storage.Put(key, value);
        }

        public T Get<T>(string key, T defaultValue)
        {
            return _storage.Get(key, defaultValue);
        }
    }
}
