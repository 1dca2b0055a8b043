namespace Slots.Common.DeviceInfo
{
    /// <summary>
    /// Values kept on the device under a key, across sessions.
    /// </summary>
    public interface IKeyValueStorage
    {
        bool Contains(string key);

        void Put<T>(string key, T value);
    }
}
