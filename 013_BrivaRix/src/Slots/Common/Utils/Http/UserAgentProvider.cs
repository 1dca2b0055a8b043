using System.Threading.Tasks;
using Evtero.Platform;

namespace Slots.Common.Utils.Http
{
    /// <summary>
    /// Asks the platform for its browser's user agent once, on the main thread (where a browser
    /// view may be made), and keeps it in the cache for later calls and runs.
    /// </summary>
    public abstract class UserAgentProvider : IUserAgentProvider
    {
        private readonly IPlatform _platform;
        private readonly IUserAgentCache _userAgentCache;

        protected UserAgentProvider(IPlatform platform, IUserAgentCache userAgentCache)
        {
            _platform = platform;
            _userAgentCache = userAgentCache;
        }

        protected abstract Task<string> GetUserAgentInternalAsync();

        public async Task<string> GetUserAgentAsync()
        {
            var userAgent = _userAgentCache.UserAgent;
            if (string.IsNullOrEmpty(userAgent))
            {
                userAgent = await Task.Factory.StartNew(GetUserAgentInternalAsync, default, TaskCreationOptions.None,
                    _platform.MainThreadEnvironment.TaskScheduler).Unwrap();
                _userAgentCache.UserAgent = userAgent;
            }

            return userAgent;
        }
    }
}
