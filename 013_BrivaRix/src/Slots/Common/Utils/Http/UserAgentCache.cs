using Slots.Common.DeviceInfo;

namespace Slots.Common.Utils.Http
{
    /// <summary>
    /// Keeps the user agent in the device's storage; a new installation starts without one.
    /// </summary>
    public class UserAgentCache : IUserAgentCache
    {
        private const string UserAgentKey = "user_agent";
        private readonly IKeyValueStorage _storage;

        public UserAgentCache(IKeyValueStorage storage, VersionUpdateStatus versionUpdateStatus)
        {
            _storage = storage;
            if (versionUpdateStatus.NewInstall)
            {
                _storage.Put<string>(UserAgentKey, null);
            }
        }

        public string UserAgent
        {
            get => _storage.Get<string>(UserAgentKey, null);
            set => _storage.Put(UserAgentKey, value);
        }
    }
}
