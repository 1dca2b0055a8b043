/*
 * Asks a matching endpoint for connection details by POSTing each parameter as a request header,
 * bounded by both the caller's token and a timeout. It then checks the status, reads the body,
 * deserializes it and requires a non-blank address, destination and token. A failure at each stage
 * is reported to the observer under its own error kind and then rethrown. The outer handler passes
 * cancellation and matching exceptions through unchanged and wraps anything else as "Match node
 * failed".
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Nucleus;
using Telrania.Serialization;
using Nucleus.Workaround;

namespace Messaging.Matching {
    /// <inheritdoc />
    public class MessagingMatchingApi : IMessagingMatchingApi {
        private readonly Func<HttpClient> _createClient;
        private readonly IDtoFormatter _dtoFormatter;
        private readonly IMessagingMatchingApiObserver _observer;
        private readonly int _timeoutMs;

        /// <summary>Default ctor</summary>
        /// <param name="createClient">Delegate type that returns configured <see cref="HttpClient" /></param>
        /// <param name="dtoFormatter">Response deserialize</param>
        /// <param name="observer">Observes api events</param>
        /// <param name="timeoutMs">Access endpoint timeout</param>
        public MessagingMatchingApi(Func<HttpClient> createClient, IDtoFormatter dtoFormatter, IMessagingMatchingApiObserver observer, int timeoutMs = 10000) {
            _createClient = createClient;
            _dtoFormatter = dtoFormatter;
            _observer = observer;
            _timeoutMs = timeoutMs;
        }

        /// <inheritdoc />
        public async Task<MessagingMatchResponse> MatchAsync(string matchingUrl, Dictionary<string, string> parameters, CancellationToken cancellationToken) {
            try {
                using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Post, matchingUrl);
                // Headers.Add throws on malformed or content-only header names; the outer catch
                // wraps that without any observer call.
                foreach (var keyValuePair in parameters)
                    httpRequestMessage.Headers.Add(keyValuePair.Key, keyValuePair.Value);
                // A fresh client comes from the factory on every call.
                using var httpClientWrapper = new HttpClientCancellationChecker(_createClient());

                HttpResponseMessage httpResponseMessage;
                try {
                    // Cancels when the caller cancels or after _timeoutMs, 10000 ms by default.
                    using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
                    cts.CancelAfter(_timeoutMs);
                    // An OperationCanceledException thrown here is reported as RequestFailed and
                    // then escapes unwrapped through the outer catch.
                    httpResponseMessage = await httpClientWrapper.SendAsync(httpRequestMessage, cts.Token).ConfigureAwait(false);
                } catch (Exception e) {
                    _observer.Error(MessagingMatchingApiError.RequestFailed, e: e);
                    throw;
                }

                // Disposes the response on every path out of the method, including the throws
                // below.
                using var responseMessage = httpResponseMessage;
                try {
                    // Any non-2xx status throws; the status name goes to the observer as the
                    // message.
                    httpResponseMessage.EnsureSuccessStatusCode();
                } catch (Exception e) {
                    _observer.Error(MessagingMatchingApiError.NonSuccessStatusCode, httpResponseMessage.StatusCode.ToString(), e);
                    throw;
                }

                string body;
                try {
                    body = await httpResponseMessage.Content.ReadAsStringAsync().ConfigureAwait(false);
                } catch (Exception e) {
                    _observer.Error(MessagingMatchingApiError.ReadResponseFailed, e: e);
                    throw;
                }

                MessagingMatchResponse response;
                try {
                    response = _dtoFormatter.Deserialize<MessagingMatchResponse>(body);
                } catch (DtoFormatterException e) {
                    _observer.Error(MessagingMatchingApiError.DeserializeFailed, body, e);
                    throw;
                }

                // The exception carries both the raw body and whatever was parsed.
                if (response == null || string.IsNullOrWhiteSpace(response.address) || string.IsNullOrWhiteSpace(response.destination) || string.IsNullOrWhiteSpace(response.token)) {
                    _observer.Error(MessagingMatchingApiError.InvalidResponse, body);
                    throw new MessagingMatchingException("Invalid response", body, response);
                }

                return response;
            } catch (OperationCanceledException) {
                throw;
            } catch (MessagingMatchingException) {
                throw;
            } catch (Exception e) {
                throw new MessagingMatchingException("Match node failed", null, null, e);
            }
        }
    }
}
