/*
 * Holds client details such as version, language, container, platform, market, device RAM and a
 * deep link, and resolves an Appsflyer identifier either from a fixed string or from an async
 * delegate given at construction.
 */
using System;
using System.Threading.Tasks;

namespace UserService
{
    public class ClientInfo : IClientInfo
    {
        private readonly string _appsflyerId;
        private readonly Func<Task<string>> _appsflyerIdFunc;

        public ClientInfo(string appsflyerId)
        {
            _appsflyerId = appsflyerId;
        }

        public ClientInfo(Func<Task<string>> appsflyerIdFunc)
        {
            _appsflyerIdFunc = appsflyerIdFunc;
        }

        public string ClientVersion { get; set; }

        public DeepLink Link { get; set; }

        public string ClientLanguage { get; set; }

        public string ContainerType { get; set; }

        public string PlatformType { get; set; }

        public string MarketType { get; set; }

        /// <summary>
        /// A non-null fixed id wins and is wrapped in an already completed task. Otherwise the
        /// delegate is invoked on each call, so its result is never cached here.
        /// </summary>
        public Task<string> GetAppsflyerIdAsync() => _appsflyerId == null ? _appsflyerIdFunc.Invoke() : Task.FromResult(_appsflyerId);

        public int DeviceRamTotal { get; set; }
    }
}
