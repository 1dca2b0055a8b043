/*
 * Obtains or renews a socket session by POSTing a UTF-8 JSON payload to the endpoint's auth URI,
 * then returns a copy of the endpoint carrying the session id from the response. Authorize and
 * ProlongSession each supply a request factory to PerformSessionObtainRequest. That method sends
 * the request through GetHttpResponsePayload, deserializes an AuthResponseDto, checks the session
 * id and updates TransportsSettings. A 401 response, any other failure status and cancellation
 * reach the caller as their own exception types, unwrapped. Any other failure is logged and
 * wrapped in AuthorizationFailedException.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Nucleus.Dto;
using Nucleus.Endpoint;
using Nucleus.Logging;
using Telrania.Serialization;
using Nucleus.Workaround;

namespace Nucleus.Authorization
{
    /// <summary>
    /// Holds mutable state in TransportsSettings, which every successful response that carries
    /// transports overwrites.
    /// </summary>
    public class AuthorizationService : IAuthorizationService
    {
        /// <summary>
        /// Process names that appear in the start, success, cancel and failure log lines.
        /// </summary>
        private const string Authorization = "Authorization";
        private const string SessionProlonging = "Session prolonging";
        
        private readonly Func<HttpClient> _httpClientFactory;
        private readonly IDtoFormatter _dtoFormatter;
        private readonly LogContext _logContext;

        private static readonly Logger Log = LogManager.GetLogger("AuthorizationService");

        /// <summary>
        /// Stays null until a response contains transports; a response without them keeps the
        /// previous value.
        /// </summary>
        public TransportSettings[] TransportsSettings { get; private set; }

        public AuthorizationService(Func<HttpClient> httpClientFactory, IDtoFormatter dtoFormatter, LogContext logContext)
        {
            _httpClientFactory = httpClientFactory;
            _dtoFormatter = dtoFormatter;
            _logContext = logContext;
        }

        public Task<IConnectionEndpoint> Authorize(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            // The request is passed as a factory so that GetHttpResponsePayload creates the
            // message and disposes it with its using block.
            return PerformSessionObtainRequest(Authorization, () => 
                CreateHandshakeRequest(endpoint.AuthUri, new AuthDto(endpoint.AccessToken, endpoint.ClientInfo, endpoint.ExtraParams)),
                endpoint, 
                cancellationToken);
        }

        public Task<IConnectionEndpoint> ProlongSession(IConnectionEndpoint endpoint, CancellationToken cancellationToken)
        {
            var builder = new UriBuilder(endpoint.AuthUri);
            builder.Query = $"{Constants.SocketSessionQueryParam}={endpoint.SessionId}";            

            // Unlike Authorize, the payload carries no access token; the session id in the query
            // identifies the session being renewed.
            return PerformSessionObtainRequest(SessionProlonging, 
                () => CreateHandshakeRequest(builder.Uri, new ProlongDto(endpoint.ClientInfo, endpoint.ExtraParams)),
                endpoint, 
                cancellationToken);
        }
        
        /// <summary>
        /// The formatter serializes the payload, and the result is sent as an application/json body
        /// in a POST.
        /// </summary>
        private HttpRequestMessage CreateHandshakeRequest(Uri uri, object payload) => 
            new HttpRequestMessage(HttpMethod.Post, uri){
                Content = new StringContent(_dtoFormatter.Serialize(payload), Encoding.UTF8, "application/json")
            };
        
        private async Task<IConnectionEndpoint> PerformSessionObtainRequest(string processName, 
            Func<HttpRequestMessage> requestFactory, 
            IConnectionEndpoint endpoint, 
            CancellationToken cancellationToken)
        {   
            Log.Info(_logContext, $"{processName} started");
                        
            try
            {                 
                var payload = await GetHttpResponsePayload(requestFactory, cancellationToken).ConfigureAwait(false);
                
                var authDto = _dtoFormatter.Deserialize<AuthResponseDto>(payload);
                // An empty session counts as a failure; the InvalidDataException falls through to
                // the generic catch and becomes an AuthorizationFailedException.
                if (string.IsNullOrEmpty(authDto.socketSession))
                    throw new InvalidDataException("Bad response. Socket session is empty or null");

                if (authDto.transports != null) 
                    TransportsSettings = authDto.transports;
                
                var sessionId = authDto.socketSession;                
                Log.Info(_logContext, $"{processName} successfully complete. [sessionId: '{sessionId}']");
        
                // The caller receives the result of WithSession, not the endpoint it passed in.
                return endpoint.WithSession(sessionId);
            }                        
            catch (UnauthorizedAccessException)
            {
                // Invalid or expired credentials are rethrown without logging or wrapping, so
                // callers can tell them apart from other failures.
                throw;  
            }
            catch (OperationCanceledException)
            {
                Log.Info(_logContext, $"{processName} cancelled");
                // Kept as OperationCanceledException so that RetryAuthorizationServiceDecorator
                // can tell a timeout from a caller cancellation.
                throw;  
            }
            catch (AuthorizationUnsuccessStatusCodeException)
            {
                // Non-401 failure statuses pass through unwrapped, with the status code in the
                // message.
                throw;
            }
            catch (Exception e)
            {
                // Network, deserialization and empty-session errors all end up here, with the
                // original exception kept as the inner one.
                Log.Error(_logContext, $"{processName} failed", e);
                throw new AuthorizationFailedException("Authorization request failed", e);
            }
        }

        private async Task<string> GetHttpResponsePayload(Func<HttpRequestMessage> requestFactory, CancellationToken cancellationToken)
        {
            // Each call takes a new client from the factory, wraps it, and disposes the wrapper
            // when the call ends.
            using (var httpClient = new HttpClientCancellationChecker(_httpClientFactory()))
            {
                using (var httpRequest = requestFactory())
                {
                    Log.Debug(_logContext, $"Execute '{httpRequest.Method} {httpRequest.RequestUri}'");
                    using (var response = await httpClient.SendAsync(httpRequest, cancellationToken).ConfigureAwait(false))
                    {
                        // 401 is tested before the general success check so that it gets its own
                        // exception type.
                        if (response.StatusCode == HttpStatusCode.Unauthorized)
                        {
                            throw new UnauthorizedAccessException($"Request failed: {httpRequest.RequestUri}. Unauthorized access, " +
                                                                  "credentials are invalid or expired");
                        }
                        
                        if (!response.IsSuccessStatusCode)
                        {
                            throw new AuthorizationUnsuccessStatusCodeException($"Request failed: {httpRequest.RequestUri}. " +
                                                                                $"Status code: {response.StatusCode}");
                        }
                        
                        // The body is read only after a success status and is returned as a raw
                        // string for the caller to deserialize.
                        var payload = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                        return payload;    
                    }
                }
            }
        }
    }
}
