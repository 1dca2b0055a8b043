/*
 * Serves HTTP responses from a cache and merges concurrent requests for the same URI into one call
 * to the inner handler, in the same way as the delegating variant, but with the cache itself as
 * the source of every returned body. The cache manager supplies the key hash. On a hit, Open's
 * stream is wrapped directly. On a miss, LoadAndStore writes the body to the cache through Store
 * and then reopens it, once for each waiter and once for the caller. Because the body is read back
 * from the cache, a failure in Store fails the loader and every waiter alike. The static waiters
 * map and its two lock checks govern who loads and who waits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using XLog;

namespace Core.Cache
{
    public class CachingHandler : DelegatingHandler
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("CachingHandler");
        private readonly CacheManager _cacheManager;
        /// <summary>
        /// When true, cache hits are ignored and a request that is not joining an in-flight load
        /// always goes to the inner handler, though its body is still stored.
        /// </summary>
        private readonly bool _forceReload;
        /// <summary>
        /// Static and separate from the map in CacheDelegatingHandler, so the two handlers never
        /// merge requests with each other. It is keyed by hash, its lists hold queued callers, and
        /// it is always accessed under a lock on itself.
        /// </summary>
        private static readonly Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>> WaitersMap = new Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>>();

        public CachingHandler(CacheManager cacheManager, bool forceReload = false)
        {
            _cacheManager = cacheManager;
            _forceReload = forceReload;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // The key comes from the cache manager, so it matches the name that Store and Open use
            // for the entry.
            var hash = _cacheManager.CreateHash(request.RequestUri.AbsoluteUri);
            Log.Trace($"Send request {request.RequestUri} with {hash} hash");

            // A load already running for this key takes priority over the cache: the caller is
            // queued on it.
            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                if (WaitersMap.TryGetValue(hash, out waiters))
                {
                    var completionSource = new TaskCompletionSource<HttpResponseMessage>();
                    waiters.Add(completionSource);
                    return completionSource.Task;
                }
            }

            if (!_forceReload)
            {
                // Open returns null on a miss, which falls through to loading.
                var stream = _cacheManager.Open(hash);
                if (stream != null)
                {
                    Log.Trace($"Returning cached stream for request {request.RequestUri} with {hash} hash");
                    return Task.FromResult(CreateHttpResponseFromStream(request, stream));
                }
            }

            // Rechecked because a load may have been registered since the first lock. The caller
            // that creates the entry loads, and any later caller waits.
            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                if (!WaitersMap.TryGetValue(hash, out waiters))
                {
                    waiters = new List<TaskCompletionSource<HttpResponseMessage>>();
                    WaitersMap[hash] = waiters;
                    return LoadAndStore(hash, request, cancellationToken);
                }

                var completionSource = new TaskCompletionSource<HttpResponseMessage>();
                waiters.Add(completionSource);
                return completionSource.Task;
            }
        }

        /// <summary>
        /// Synthesizes a 200 OK HTTP/1.1 response for a cache hit; setting ContentLength requires a
        /// stream whose Length is available.
        /// </summary>
        private static HttpResponseMessage CreateHttpResponseFromStream(HttpRequestMessage request, Stream stream)
        {
            return new HttpResponseMessage
            {
                Content = new StreamContent(stream)
                {
                    Headers =
                    {
                        ContentLength = stream.Length
                    }
                },
                ReasonPhrase = "OK",
                RequestMessage = request,
                StatusCode = HttpStatusCode.OK,
                Version = new Version(1, 1),
            };
        }

        /// <summary>
        /// Keeps the real response's status, reason, request and version, but not its headers.
        /// </summary>
        private static HttpResponseMessage CreateHttpResponseFromStream(HttpResponseMessage response, Stream stream)
        {
            return new HttpResponseMessage
            {
                Content = new StreamContent(stream)
                {
                    Headers =
                    {
                        ContentLength = stream.Length
                    }
                },
                ReasonPhrase = response.ReasonPhrase,
                RequestMessage = response.RequestMessage,
                StatusCode = response.StatusCode,
                Version = response.Version
            };
        }

        /// <summary>
        /// The body goes straight from the network content into the cache without an in-memory
        /// buffer. Every response afterwards reads from the stored entry, so the loader and waiters
        /// see identical bytes.
        /// </summary>
        private async Task<HttpResponseMessage> LoadAndStore(string hash, HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            try
            {
                Log.Trace($"Loading content from {request.RequestUri} and storing to cache");

                using (var message = await base.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    // A non-success status throws into the general catch, failing all waiters and
                    // storing nothing.
                    message.EnsureSuccessStatusCode();
                    // Must complete before any Open call below, since every returned stream reads
                    // what Store wrote.
                    await _cacheManager.Store(message.Content, hash);
                    // Completing the waiters also removes the map entry, so any request arriving
                    // after this point is served as a cache hit.
                    SetResultForWaitingTasks(hash, message);

                    var stream = _cacheManager.Open(hash);
                    var response = CreateHttpResponseFromStream(message, stream);
                    return response;
                }
            }
            catch (OperationCanceledException)
            {
                // Waiters are cancelled and the entry is cleared, allowing a later request to
                // retry the load.
                SetCanceledForWaitingTasks(hash);
                Log.Warn($"Loading content from \"{request.RequestUri}\" was cancelled");
                throw;
            }
            catch (Exception exception)
            {
                SetExceptionForWaitingTasks(hash, exception);
                Log.Warn($"Loading and storing content \"{request.RequestUri}\" was failed", exception);
                throw;
            }
        }

        /// <summary>
        /// Each waiter opens its own stream, so no two responses share a read position or dispose
        /// each other's stream.
        /// </summary>
        private void SetResultForWaitingTasks(string hash, HttpResponseMessage result)
        {
            var waitingTasks = GetWaitingTaskCompletionSources(hash);
            if (waitingTasks == null) return;
            foreach (var taskCompletionSource in waitingTasks)
            {
                var stream = _cacheManager.Open(hash);
                taskCompletionSource.SetResult(CreateHttpResponseFromStream(result, stream));
            }
        }

        private void SetExceptionForWaitingTasks(string hash, Exception exception)
        {
            var waitingTasks = GetWaitingTaskCompletionSources(hash);
            if (waitingTasks == null) return;
            foreach (var completionSource in waitingTasks)
                completionSource.SetException(exception);
        }

        private void SetCanceledForWaitingTasks(string hash)
        {
            var waitingTasks = GetWaitingTaskCompletionSources(hash);
            if (waitingTasks == null) return;
            foreach (var completionSource in waitingTasks)
                completionSource.SetCanceled();
        }

        /// <summary>
        /// Atomically takes and removes the waiters for a hash, or returns null if none is
        /// registered; after removal, new requests stop joining this load.
        /// </summary>
        private List<TaskCompletionSource<HttpResponseMessage>> GetWaitingTaskCompletionSources(string hash)
        {
            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> tasks;
                if (WaitersMap.TryGetValue(hash, out tasks))
                    WaitersMap.Remove(hash);
                return tasks;
            }
        }

    }
}
