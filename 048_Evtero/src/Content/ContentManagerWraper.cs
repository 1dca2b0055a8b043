/*
 * Wraps another content manager so that every stream or resource name is first looked up under a
 * base directory and then, if that lookup yields null, looked up as given. The path helpers,
 * Dispose and UnLoad go straight to the wrapped manager. Tag is the only state the wrapper keeps
 * for itself. Every typed and name-only Load or LoadAsync overload builds a ResourceInfo and goes
 * through the ResourceInfo overload, so the two-step lookup lives in that one method for each
 * variant.
 */
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evtero.Content
{
    public class ContentManagerWraper : IContentManager 
    {
        private readonly IContentManager _contentManager;
        private readonly string _basePath;

        public ContentManagerWraper(IContentManager manager, string basePath)
        {
            _contentManager = manager;
            _basePath = basePath;
        }

        /// <summary>
        /// Disposing the wrapper also disposes the wrapped manager, so anything else still holding
        /// that manager is left with a disposed object.
        /// </summary>
        public void Dispose()
        {
            _contentManager.Dispose();
        }

        /// <summary>
        /// Stored on the wrapper itself; the wrapped manager's Tag is neither read nor changed.
        /// </summary>
        public object Tag
        {
            get;
            set;
        }

        public string GetDirectoryName(string path)
        {
            return _contentManager.GetDirectoryName(path);
        }

        public string GetFileName(string path)
        {
            return _contentManager.GetFileName(path);
        }

        public string CombinePath(string path1, string path2)
        {
            return _contentManager.CombinePath(path1, path2);
        }

        /// <summary>
        /// With base "levels" and name "a.png", this first opens CombinePath("levels", "a.png") and
        /// opens "a.png" only when that returns null. If the first open throws instead of returning
        /// null, no fallback happens.
        /// </summary>
        public Stream OpenStream(string name)
        {
            var path = _contentManager.CombinePath(_basePath, name);
            var result = _contentManager.OpenStream(path);
            if(result == null) {
                result = _contentManager.OpenStream(name);
            }

            return result;
        }

        public async Task<Stream> OpenStreamAsync(string name)
        {
            var result = await _contentManager.OpenStreamAsync(_contentManager.CombinePath(_basePath, name));
            return result ?? await _contentManager.OpenStreamAsync(name);
        }

        public Task<T> LoadAsync<T>(string name) where T : class
        {
            return LoadAsync<T>(new ResourceInfo(typeof(T), name));
        }

        public Task<object> LoadAsync(Type type, string name)
        {
            return LoadAsync(new ResourceInfo(type, name));
        }

        /// <summary>
        /// The `as` cast gives null when the loaded object is not a T, the same result as when
        /// nothing was found.
        /// </summary>
        public async Task<T> LoadAsync<T>(ResourceInfo resourceInfo) where T : class
        {
            return await LoadAsync(resourceInfo) as T;
        }

        /// <summary>
        /// The same two attempts as Load: under the base directory, then as given.
        /// </summary>
        public async Task<object> LoadAsync(ResourceInfo resourceInfo)
        {
            var res = await _contentManager.LoadAsync(resourceInfo.NewInstance(Path.Combine(_basePath, resourceInfo.Name)));
            return res ?? await _contentManager.LoadAsync(resourceInfo);
        }

        public T Load<T>(string name) where T : class
        {
            return Load<T>(new ResourceInfo(typeof(T), name));
        }

        public object Load(Type type, string name)
        {
            return Load(new ResourceInfo(type, name));
        }

        public T Load<T>(ResourceInfo resourceInfo) where T : class
        {
            return Load(resourceInfo) as T;
        }

        /// <summary>
        /// Rebasing here uses Path.Combine, whereas OpenStream uses the wrapped manager's
        /// CombinePath. A null from the rebased load triggers a second load of the original,
        /// unchanged resourceInfo.
        /// </summary>
        public object Load(ResourceInfo resourceInfo)
        {
            object res = null;

            var rebasedResourceInfo = resourceInfo.NewInstance(Path.Combine(_basePath, resourceInfo.Name));
            res = _contentManager.Load(rebasedResourceInfo);
            if(res == null) {
                res = _contentManager.Load(resourceInfo);
            }

            return res;
        }

        public void UnLoad()
        {
            _contentManager.UnLoad();
        }
    }
}
