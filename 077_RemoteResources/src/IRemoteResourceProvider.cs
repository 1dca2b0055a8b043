using System.Collections.Generic;
using System.Threading.Tasks;

namespace RemoteResources
{
    /// <summary>
    /// The remote definitions of the bundles' files.
    /// </summary>
    public interface IRemoteResourceProvider<TBundleId, TResource>
    {
        bool Initialized { get; }

        Task Initialize();

        List<TResource> GetRemoteResources(TBundleId bundleId);
    }
}
