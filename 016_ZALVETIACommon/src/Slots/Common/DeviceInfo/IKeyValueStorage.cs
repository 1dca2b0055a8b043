namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// Values kept on the device under a key, across sessions.
    /// </summary>
    public interface IKeyValueStorage
    {
        bool Contains(string key);

        void Put<T>(string key, T value);

        /// <summary>
        /// The value kept under the key, or the default given where there is none.
        /// </summary>
        T Get<T>(string key, T defaultValue);
    }
}
