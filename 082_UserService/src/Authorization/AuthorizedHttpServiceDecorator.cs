/*
 * Wraps an HTTP service so that each request carries the session token in a header, and retries
 * once with a refreshed token when the response is 401. Both request methods route through one
 * generic send helper, and Dispose forwards to the wrapped service.
 */
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Melretix.Threading.Tasks;

namespace UserService.Authorization
{
    public class AuthorizedHttpServiceDecorator : IHttpService
    {
        private const string SessionTokenHeader = "sessionToken";

        private readonly IHttpService _httpService;
        /// <summary>
        /// Protected so the web subclass can call the refresh.
        /// </summary>
        protected readonly IAuthorizationFacade _authorizationFacade;


        public AuthorizedHttpServiceDecorator(
            IHttpService httpService, 
            IAuthorizationFacade authorizationFacade
        )
        {
            _httpService = httpService;
            _authorizationFacade = authorizationFacade;
        }
        
        public Task<HttpResponseWithStringContent> GetStringResponseAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return SendAuthorizedAsync(_httpService.GetStringResponseAsync, request, cancellationToken);
        }

        public Task<HttpContentResponse> SendRequestAsync(HttpRequest request, CancellationToken cancellationToken)
        {
            return SendAuthorizedAsync(_httpService.SendRequestAsync, request, cancellationToken);
        }
        
        public void Dispose()
        {
            _httpService.Dispose();
        }

        /// <summary>
        /// Sets the header on the caller's request object, then sends. On a 401 it forces a refresh
        /// and resends the same request with the new header, once only, so a second 401 is returned
        /// as is. The token call throws InvalidOperationException when the user is not logged in.
        /// </summary>
        protected virtual async Task<T> SendAuthorizedAsync<T>(
            System.Func<HttpRequest, CancellationToken, Task<T>> requestAction,
            HttpRequest request, 
            CancellationToken token
        ) where T : HttpResponse
        {
            var sessionToken = await _authorizationFacade.GetSessionTokenAsync().ConfigureAwaitSafe(false);
            // The token calls take no cancellation token, so cancellation is checked only after
            // them, before sending.
            token.ThrowIfCancellationRequested();
            request.SetHeader(SessionTokenHeader, sessionToken);
            var response = await requestAction(request, token).ConfigureAwaitSafe(false);
            // re-try in case if session token is expired
            if (response.StatusCode == 401)
            {
                // Parallel requests that all get 401 share a single refresh through the facade.
                sessionToken = await _authorizationFacade.RefreshSessionTokenAsync().ConfigureAwaitSafe(false);
                token.ThrowIfCancellationRequested();
                request.SetHeader(SessionTokenHeader, sessionToken);
                response = await requestAction(request, token).ConfigureAwaitSafe(false);
            }

            return response;
        }
    }
}
