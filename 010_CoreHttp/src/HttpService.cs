/*
 * Sends HTTP requests through a throttler and turns every outcome into an HttpResponse instead of
 * throwing. The public overloads build an HttpRequest when needed and pick a body reader: string,
 * bytes or a buffered stream. GetResponse maps the method to a client call and hands it to
 * Execute. Execute checks for disposal, takes a throttler lock, runs the send, captures headers,
 * optionally checks the status code and reads the body. SendAsync makes a new client from the
 * factory for each request, and Dispose cancels one token that is shared by in-flight and later
 * requests.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Core.Utils;
using XLog;

namespace Core.Http
{
	public class HttpService : IDisposable, IHttpService
	{
		private readonly Func<HttpClient> _createClient;
		private readonly HttpThrottler _throttler;
		private readonly IHttpResponseHeadersProvider _httpResponseHeadersProvider;
		/// <summary>
		/// Cancelled only by Dispose; its token is cached so GetResponse can link it into each
		/// request's cancellation.
		/// </summary>
		private readonly CancellationTokenSource _cts;
		private readonly CancellationToken _disposeToken;
		/// <summary>
		/// Static, so numbering is shared by all instances; it is used only to tag log lines.
		/// </summary>
		private static int _requestCounter;

		private static readonly Logger Log = LogManager.Default.GetLogger("HttpService");

		public HttpService(Func<HttpClient> createClient,
            HttpThrottler throttler,
            IHttpResponseHeadersProvider httpResponseHeadersProvider)
		{
			_createClient = createClient;
			_throttler = throttler;
            _httpResponseHeadersProvider = httpResponseHeadersProvider;
			_cts = new CancellationTokenSource();
			_disposeToken = _cts.Token;
		}

		public void Dispose()
		{
			// After this, Execute returns empty responses at once, and sends linked to the token
			// are cancelled.
			_cts.Cancel();
		}

		public Task<HttpResponse<string>> GetStringResponse(HttpMethod method,
			string uri,
			object request = null,
			RequestPlacement requestPlacement = RequestPlacement.WebForms,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			return GetStringResponse(new HttpRequest(method, uri, request, requestPlacement), token, configureClient);
		}

		public Task<HttpResponse<string>> GetStringResponse(HttpRequest request,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			return GetResponse(request, r => r.Content.ReadAsStringAsync(), token, configureClient);
		}

		public Task<HttpResponse<byte[]>> GetByteArrayResponse(HttpMethod method,
			string uri,
			object request = null,
			RequestPlacement requestPlacement = RequestPlacement.WebForms,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			return GetByteArrayResponse(new HttpRequest(method, uri, request, requestPlacement), token, configureClient);
		}

		public Task<HttpResponse<byte[]>> GetByteArrayResponse(HttpRequest request,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			return GetResponse(request, r => r.Content.ReadAsByteArrayAsync(), token, configureClient);
		}

		public Task<HttpResponse<Stream>> GetStreamResponse(HttpMethod method,
			string uri,
			object request = null,
			RequestPlacement requestPlacement = RequestPlacement.WebForms,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			return GetStreamResponse(new HttpRequest(method, uri, request, requestPlacement), token, configureClient);
		}

		public Task<HttpResponse<Stream>> GetStreamResponse(HttpRequest request,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			// The body is copied into a MemoryStream rewound to 0, so the caller can read it from
			// the start after Execute disposes the response message.
			return GetResponse(request, r => r.Content.ReadAsStreamAsync().ContinueWith(t =>
			{
				Stream stream = new MemoryStream();
				t.Result.CopyTo(stream);
				stream.Position = 0;
				return stream;
			}, TaskContinuationOptions.OnlyOnRanToCompletion), token, configureClient);
		}

		private async Task<HttpResponse<T>> GetResponse<T>(HttpRequest request,
			Func<HttpResponseMessage, Task<T>> read,
			CancellationToken token = default(CancellationToken),
			Action<HttpClient> configureClient = null)
		{
			// Fires when either the service is disposed or the caller's token is cancelled;
			// because each case awaits Execute, the linked source is disposed only after the
			// request finishes.
			using (var cts = CancellationTokenSource.CreateLinkedTokenSource(_disposeToken, token))
			{
				switch (request.Method)
				{
					case HttpMethod.Post:
						return await Execute(request, r => SendAsync(request, (c, content) => c.PostAsync(request.Uri, content, cts.Token), configureClient), read).ConfigureAwait(false);
					case HttpMethod.Put:
						return await Execute(request, r => SendAsync(request, (c, content) => c.PutAsync(request.Uri, content, cts.Token), configureClient), read).ConfigureAwait(false);
					// DELETE and GET ignore the content argument, though SendAsync still builds it
					// from the request.
					case HttpMethod.Delete:
						return await Execute(request, r => SendAsync(request, (c, content) => c.DeleteAsync(request.Uri, cts.Token), configureClient), read).ConfigureAwait(false);
					case HttpMethod.Get:
						return await Execute(request, r => SendAsync(request, (c, content) => c.GetAsync(request.Uri, cts.Token), configureClient), read).ConfigureAwait(false);
					default:
						// Thrown inside the async method, so it surfaces through the returned task
						// rather than synchronously.
						throw new NotSupportedException();
				}
			}
		}

		private async Task<HttpResponseMessage> SendAsync(HttpRequest request, Func<HttpClient, HttpContent, Task<HttpResponseMessage>> sendTask, Action<HttpClient> configureClient = null)
		{
			// The client and request content are disposed once the send completes; configureClient
			// runs first so it can adjust the fresh client.
			using (var c = _createClient())
			{
			    if (configureClient != null) {
			        configureClient(c);
			    }
			    using (var content = request.GetContent())
			    {
			        return await sendTask(c, content).ConfigureAwait(false);
				}
			}
		}

		private async Task<HttpResponse<T>> Execute<T>(HttpRequest request, Func<HttpRequest, Task<HttpResponseMessage>> execute, Func<HttpResponseMessage, Task<T>> read)
		{
			// A disposed service yields a response holding only the request, with no result or
			// error.
			if (_disposeToken.IsCancellationRequested) {
				return new HttpResponse<T>(request);
			}

			IDisposable requestLockDisposable;
			try {
				// Only the dispose token is passed, so waiting for a throttler slot ends only on
				// disposal; that cancellation maps to the same empty response.
				requestLockDisposable = await _throttler.AcquireRequestLock(_disposeToken);
			} catch (OperationCanceledException) {
				return new HttpResponse<T>(request);
			}

			// The lock is held until the body has been read, so the throttler counts the whole
			// exchange.
			using (requestLockDisposable)
			{
				var requestId = Interlocked.Increment(ref _requestCounter);
				Log.Trace($"HTTP Request #{requestId} sending...");

				HttpResponseMessage responseMessage;
				var sw = Stopwatch.StartNew();
				try {
					responseMessage = await execute(request).ConfigureAwait(false);
				} catch (Exception ex) {
					Log.Error($"HTTP request <?#{requestId} ?>@{request.Uri} failed after <?{sw.ElapsedMilliseconds}?>ms", ex);
					// Send failures, including timeouts and cancellation, return the exception and
					// elapsed milliseconds; no status or headers exist yet.
					return new HttpResponse<T>(request, ex, sw.ElapsedMilliseconds);
				}

			    // Headers are captured before the message is disposed, so they stay available in
			    // the result.
			    var responseHeaders = new HttpResponseHeaders(_httpResponseHeadersProvider.GetHeaders(responseMessage));
				using (responseMessage)
				{
					try {
					    // When the flag is false, non-success statuses are read and returned like
					    // successes; when true, a 404 throws here and becomes an error response
					    // that still carries the 404 status and headers.
					    if (request.EnsureResponseHasSuccessStatusCode) {
					        responseMessage.EnsureSuccessStatusCode();
					    }

						// This time covers the send up to this point; the duration stored in the
						// result below also includes reading the body.
						Log.Trace($"HTTP Request #{requestId} response read in {sw.ElapsedMilliseconds}ms");

						var encodedResult = await read(responseMessage).ConfigureAwait(false);
						return new HttpResponse<T>(request, encodedResult, sw.ElapsedMilliseconds, responseMessage.StatusCode, responseHeaders);
					} catch (Exception ex) {

					    Log.Error(string.Format("HTTP request <?#{0} ?>@{1} failed status code check. Duration <?{2}?>ms",
					        requestId, request.Uri, sw.ElapsedMilliseconds), ex);
					    return new HttpResponse<T>(request, ex, sw.ElapsedMilliseconds,
					        responseMessage.StatusCode, responseHeaders);
					}
				}
			}
		}
	}
}
