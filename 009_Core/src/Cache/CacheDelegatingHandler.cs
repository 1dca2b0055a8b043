/*
 * Serves HTTP responses from a cache keyed by a hash of the request's absolute URI, and merges
 * concurrent requests for the same URI so that only one of them reaches the inner handler.
 * SendAsync first joins any load already running for the key. Otherwise it tries the cache, unless
 * forceReload is set. On a miss it registers the key in the shared waiters map and starts
 * LoadAndCacheAsync. The loader buffers the body in memory, writes it to the cache with the
 * configured expiry, and gives each queued waiter its own copy before returning its own response.
 * On cancellation or failure the waiters get the same outcome, and in every case the map entry is
 * removed when they are collected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Cache.Extensions;
using Core.Cache.V2.Exceptions;
using XLog;

namespace Core.Cache
{
    public class CacheDelegatingHandler : DelegatingHandler
    {
        private static readonly Logger Log = LogManager.Default.GetLogger("CacheDelegatingHandler");
        private readonly CacheManagerV2 _cacheManager;
        /// <summary>
        /// Expiry passed with every entry this handler writes to the cache.
        /// </summary>
        private readonly TimeSpan _expiredIn;
        /// <summary>
        /// When true, the cache lookup is skipped, so each request that is not joining an in-flight
        /// load goes to the network, although its result is still written to the cache.
        /// </summary>
        private readonly bool _forceReload;
        /// <summary>
        /// Static, so it is shared by every instance of this handler regardless of its cache
        /// manager. A key being present means a load for that URI hash is in flight, and its list
        /// holds the callers waiting on that load; every access locks the dictionary itself.
        /// </summary>
        private static readonly Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>> WaitersMap = new Dictionary<string, List<TaskCompletionSource<HttpResponseMessage>>>();

        public CacheDelegatingHandler(CacheManagerV2 cacheManager, TimeSpan expiredIn, bool forceReload = false)
        {
            _cacheManager = cacheManager;
            _expiredIn = expiredIn;
            _forceReload = forceReload;
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            // Only the absolute URI feeds the key, so requests that differ just in method, headers
            // or body share one cache entry and one in-flight load.
            var hash = CreateHash(request.RequestUri.AbsoluteUri);
            Log.Trace($"Send request {request.RequestUri} with {hash} hash");

            // First check: if a load for this key is already running, the caller joins it and
            // neither reads the cache nor sends a request.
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

            // The cache is opened outside the lock, so other requests are not held up while it is
            // read.
            Stream stream;
            if (!_forceReload && _cacheManager.TryOpen(hash, out stream))
            {
                Log.Trace($"Returning cached stream for request {request.RequestUri} with {hash} hash");
                return Task.FromResult(CreateHttpResponseFromStream(request, stream));
            }

            // Second check: another caller may have registered a load since the first check.
            // Whoever creates the entry becomes the loader, and later callers queue until the
            // entry is removed.
            lock (WaitersMap)
            {
                List<TaskCompletionSource<HttpResponseMessage>> waiters;
                if (!WaitersMap.TryGetValue(hash, out waiters))
                {
                    waiters = new List<TaskCompletionSource<HttpResponseMessage>>();
                    WaitersMap[hash] = waiters;
                    return LoadAndCacheAsync(hash, request, cancellationToken);
                }

                var completionSource = new TaskCompletionSource<HttpResponseMessage>();
                waiters.Add(completionSource);
                return completionSource.Task;
            }
        }

        /// <summary>
        /// Builds a 200 OK HTTP/1.1 response around a cached stream; setting ContentLength reads
        /// stream.Length, so the stream must support it, and the stream is disposed with the
        /// response content.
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
        /// Copies status, reason, request and version from the real response but none of its
        /// headers, so content type and similar headers are not passed on.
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

        private async Task<HttpResponseMessage> LoadAndCacheAsync(string hash, HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            try
            {
                Log.Trace($"Loading content from {request.RequestUri} and storing to cache");

                // The network response is disposed when this block ends, so its body is copied
                // into memory first and the returned responses wrap only memory streams.
                using (var message = await base.SendAsync(request, cancellationToken).ConfigureAwait(false))
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // A non-success status throws into the general catch below, so nothing is
                    // cached and every waiter fails with the same exception.
                    message.EnsureSuccessStatusCode();

                    var stream = new MemoryStream();
                    await message.Content.CopyToAsync(stream);
                    // The copy is not given the token, so cancellation is checked again once it
                    // finishes.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        stream.Dispose();
                        throw new OperationCanceledException(cancellationToken);
                    }

                    // Rewound so that the cache write reads the body from its start.
                    stream.Seek(0, SeekOrigin.Begin);
                    TryCacheContent(hash, stream);

                    // Waiters are served before the caller's own response is built. Collecting
                    // them also removes the map entry, so later requests go to the cache.
                    await SetResultForWaitingTasks(hash, stream, message, cancellationToken);

                    // Rewound again because copying the body for the waiters left the position at
                    // the end.
                    stream.Seek(0, SeekOrigin.Begin);
                    var response = CreateHttpResponseFromStream(message, stream);
                    return response;
                }
            }
            catch (OperationCanceledException)
            {
                // Cancels every waiter and clears the entry, so the next request for this URI
                // starts a fresh load.
                SetCanceledForWaitingTasks(hash);
                Log.Warn($"Loading content from \"{request.RequestUri}\" was cancelled");
                throw;
            }
            catch (Exception exception)
            {
                SetExceptionForWaitingTasks(hash, exception);
                Log.Warn($"Loading content from \"{request.RequestUri}\" was failed", exception);
                throw;
            }
        }

        /// <summary>
        /// A CacheException only means the body is not stored; the response is still returned.
        /// Other exception types reach LoadAndCacheAsync's general catch and fail the load.
        /// </summary>
        private void TryCacheContent(string hash, Stream contentStream)
        {
            try
            {
                _cacheManager.Cache(hash, contentStream, _expiredIn);
            }
            catch (CacheException)
            {
            }
        }

        /// <summary>
        /// Each waiter gets an independent memory copy, so three waiters on a 10 KB body get three
        /// separate 10 KB streams while the loader keeps the original. If cancellation arrives
        /// partway through, the remaining waiters are cancelled and earlier ones keep their
        /// results.
        /// </summary>
        private async Task SetResultForWaitingTasks(string hash, MemoryStream stream, HttpResponseMessage result, CancellationToken cancellationToken)
        {
            var waitingTasks = GetWaitingTaskCompletionSources(hash);
            if (waitingTasks == null) return;
            foreach (var taskCompletionSource in waitingTasks)
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    taskCompletionSource.SetCanceled();
                    continue;
                }

                stream.Seek(0, SeekOrigin.Begin);
                var copyStream = await stream.CopyToMemoryStreamAsync(stream.Length);
                taskCompletionSource.SetResult(CreateHttpResponseFromStream(result, copyStream));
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
        /// Takes and removes the list under the lock in a single step, so afterwards new callers no
        /// longer join this load. It returns null when there is no entry, which callers treat as
        /// nothing to complete.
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

        private static string CreateHash(string uri)
        {
            return Utils.MD5Core.GetHashString(uri);
        }
    }
}
