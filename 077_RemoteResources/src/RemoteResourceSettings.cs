/*
 * Keeps a cache of resource lists keyed by bundle id, filled from the subclass's store on first
 * access and written back through the subclass after each change. Every public method goes through
 * GetInternal, which triggers the one-time load and creates an empty list for an unknown bundle.
 * Get hands out clones, while Set, Update and Delete edit the cached list in place and then save
 * the whole dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace RemoteResources
{
    public abstract class RemoteResourceSettings<TBundleId, TResource> : IRemoteResourceSettings<TBundleId, TResource>
        where TResource : IDownloadable<TBundleId>, ICanClone<TResource>
    {
        private Dictionary<TBundleId, List<TResource>> _storedResources;
        
        /// <summary>
        /// Receives an empty dictionary as the default; if this returns null, an empty dictionary
        /// is used instead.
        /// </summary>
        protected abstract Dictionary<TBundleId, List<TResource>> Load(Dictionary<TBundleId, List<TResource>> defaultValue);

        protected abstract void Save(Dictionary<TBundleId, List<TResource>> value);

        public List<TResource> Get(TBundleId bundleId)
        {
            // copy the list so users can't edit the resources directly
            return GetInternal(bundleId).Select(r => r.Clone()).ToList();
        }

        public void Set(TBundleId bundleId, List<TResource> resources)
        {
            var bundleResources = GetInternal(bundleId);
            bundleResources.Clear();
            bundleResources.AddRange(resources);
            Save();
        }

        public void Update(TResource resource)
        {
            var bundleResources = GetInternal(resource.BundleId);
            // Entries are matched by FileName within one bundle only; the first match wins.
            var matching = bundleResources.Find(r => r.FileName == resource.FileName);
            if (matching != null)
            {
                // Only Offset is copied onto the cached entry; the passed instance and its other
                // values are not stored.
                matching.Offset = resource.Offset;
            }
            else
            {
                bundleResources.Add(resource);
            }
            Save();
        }

        public void Delete(TResource resource)
        {
            var bundleResources = GetInternal(resource.BundleId);
            var matching = bundleResources.Find(r => r.FileName == resource.FileName);
            if (matching != null)
            {
                bundleResources.Remove(matching);
            }
            // Saves even when nothing matched.
            Save();
        }

        private List<TResource> GetInternal(TBundleId bundleId)
        {
            // ensure the resources cache has been loaded
            Load();

            if (!_storedResources.TryGetValue(bundleId, out var resources))
            {
                resources = new List<TResource>();
                // The new empty entry stays in the cache and is persisted by the next Save, even
                // when it was created by a read through Get.
                _storedResources.Add(bundleId, resources);
            }
            
            return resources;
        }

        private void Load()
        {
            // Only the first call reaches the store; later calls keep the cached dictionary and
            // never reread it.
            _storedResources = _storedResources 
                ?? Load(new Dictionary<TBundleId, List<TResource>>()) 
                ?? new Dictionary<TBundleId, List<TResource>>();
        }

        private void Save()
        {
            Save(_storedResources);
        }
    }
}
