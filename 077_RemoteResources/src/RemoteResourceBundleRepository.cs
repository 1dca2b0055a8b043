using System;

namespace RemoteResources
{
    /// <summary>
    /// Builds a bundle from its remote definition, taking for each file the download progress kept
    /// in the settings while the stored size still matches.
    /// </summary>
    public class RemoteResourceBundleRepository<TBundleId, TResource>
        where TResource : IDownloadable<TBundleId>, ICanClone<TResource>
    {
        private readonly IRemoteResourceProvider<TBundleId, TResource> _provider;
        private readonly IRemoteResourceSettings<TBundleId, TResource> _settings;

        public RemoteResourceBundleRepository(IRemoteResourceProvider<TBundleId, TResource> provider,
            IRemoteResourceSettings<TBundleId, TResource> settings)
        {
            _provider = provider;
            _settings = settings;
        }

        public TBundle Get<TBundle>(TBundleId bundleId) where TBundle : RemoteResourceBundle<TBundleId, TResource>, new()
        {
            var stored = _settings.Get(bundleId);
            var resources = _provider.GetRemoteResources(bundleId);
            foreach (var resource in resources)
            {
                var match = stored.Find(s => s.FileName == resource.FileName);
                if (match != null && match.Size == resource.Size)
                {
                    resource.Offset = match.Offset;
                }
            }

            return new TBundle { Id = bundleId, Resources = resources };
        }

        /// <summary>
        /// How much of the bundle is stored, from 0 to 1: the stored bytes of its files over their
        /// sizes; 0 while no file's size is known.
        /// </summary>
        public float GetProgress(TBundleId bundleId)
        {
            long size = 0, stored = 0;
            foreach (var resource in Get<RemoteResourceBundle<TBundleId, TResource>>(bundleId).Resources)
            {
                size += resource.Size;
                stored += Math.Min(resource.Offset, resource.Size);
            }

            return size == 0 ? 0f : (float)stored / size;
        }
    }
}
