using System.Threading;
using System.Threading.Tasks;

namespace Slots.Common.DynamicAssets.Provider
{
    /// <summary>
    /// The settings the server configures among a feature's dynamic assets: the named config of
    /// the asset, read from its JSON into T.
    /// </summary>
    public interface IDynamicConfigProvider
    {
        Task<T> GetDynamicAssetsConfigAsync<T>(string assetKey, string configName, CancellationToken cancellationToken);
    }
}
