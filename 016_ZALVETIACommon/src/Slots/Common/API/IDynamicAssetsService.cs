using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Slots.Common.Models;

namespace Slots.Common.API
{
    /// <summary>
    /// The assets the server configures for a feature (by its remote assets id): image addresses,
    /// texts and settings, each under its name.
    /// </summary>
    public interface IDynamicAssetsService
    {
        /// <summary>
        /// The loader the images named by the assets are downloaded with.
        /// </summary>
        WebImageLoader ImageLoader { get; }

        /// <summary>
        /// The values of the named assets; a name the feature does not configure is left out.
        /// </summary>
        Task<IDictionary<string, string>> GetAssetsAsync(int assetsId, IEnumerable<string> names, CancellationToken token = default);
    }
}
