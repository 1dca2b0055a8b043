using System.Collections.Generic;

namespace RemoteResources
{
    /// <summary>
    /// The download state kept for each bundle's files.
    /// </summary>
    public interface IRemoteResourceSettings<TBundleId, TResource>
    {
        List<TResource> Get(TBundleId bundleId);

        void Update(TResource resource);
    }
}
