/*
 * Fetches a JSON document from RemoteResourcesUrl, converts it with the supplied transform into
 * resource lists keyed by bundle id, and caches the result. GetRemoteResources returns an empty
 * list until Initialize has run, or for an unknown id. Each fetch builds a client from the
 * factory, retries failures and passes the body, or an empty string, to the transform.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace RemoteResources
{
    public class RemoteResourceProvider<TBundleId, TResource> : IRemoteResourceProvider<TBundleId, TResource>
        where TResource : IDownloadable<TBundleId>, ICanClone<TResource>
    {
        private readonly Func<HttpClient> _getClient;
        private readonly Func<string, Dictionary<TBundleId, List<TResource>>> _transform;
        private Dictionary<TBundleId, List<TResource>> _remoteResources;

        public RemoteResourceProvider(
            Func<HttpClient> getClient,
            Func<string, Dictionary<TBundleId, List<TResource>>> transform)
        {
            _getClient = getClient;
            _transform = transform;
        }

        /// <summary>
        /// An empty dictionary counts as not initialized, so the next Initialize call fetches
        /// again.
        /// </summary>
        public bool Initialized => _remoteResources != null && _remoteResources.Count > 0;

        public virtual string RemoteResourcesUrl => string.Empty;

        public virtual async Task Initialize()
        {
            if (Initialized)
                return;

            _remoteResources = await GetRemoteResourceDefinitions(RemoteResourcesUrl);
        }

        public List<TResource> GetRemoteResources(TBundleId bundleId)
        {
            var resources = new List<TResource>();

            if (_remoteResources != null && _remoteResources.ContainsKey(bundleId))
            {
                // Clones are returned so callers can change items without altering the cached
                // definitions.
                resources.AddRange(_remoteResources[bundleId].Select(p => p.Clone()));
            }

            return resources;
        }

        protected virtual async Task<Dictionary<TBundleId, List<TResource>>> GetRemoteResourceDefinitions(
            string remoteResourcesUrl)
        {
            var json = await GetStringAsync(remoteResourcesUrl);

            return _transform(json);
        }

        private async Task<string> GetStringAsync(string url)
        {
            // Stays empty if no attempt gets a successful response, and _transform then receives the empty
            // string.
            var responseString = string.Empty;
            var httpClient = _getClient();

            // The client from the factory is disposed when this fetch ends.
            using (httpClient)
            {
                HttpResponseMessage response = null;
                // The check tries-- > 0 runs after each failure, so a URL that always fails is
                // requested six times: one attempt plus five retries while tries counts down from
                // 5, with no pause between them.
                var tries = 5;
                bool retry;

                do
                {
                    retry = false;

                    try
                    {
                        response = await httpClient.GetAsync(url).ConfigureAwait(false);
                        response.EnsureSuccessStatusCode();
                    }
                    catch (Exception)
                    {
                        retry = true;
                    }
                } while ((retry) && (tries-- > 0));

                // If the last attempt threw inside GetAsync, response still holds an earlier
                // failed response, so the status is checked as well as null.
                if (response != null && response.IsSuccessStatusCode)
                {
                    responseString = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }

                response = null;
            }

            return responseString;
        }
    }
}
