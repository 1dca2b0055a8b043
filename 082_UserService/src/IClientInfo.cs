/*
 * Client and device facts exposed as properties; only the Appsflyer id is fetched asynchronously.
 */
using System.Threading.Tasks;

namespace UserService
{
    public interface IClientInfo
    {
        string ClientVersion { get;}
        DeepLink Link { get; }
        string ClientLanguage { get; }
        string ContainerType { get; }
        string PlatformType { get; }

        string MarketType { get; }

        Task<string> GetAppsflyerIdAsync();
        int DeviceRamTotal { get; }
    }
}
