/*
 * Web version of the authorized decorator. It marks each request to send credentials in place of a
 * token header, and on a 401 it refreshes the server session through the facade and resends once.
 */
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using UserService.API.Extensions;

namespace UserService.Authorization
{
    public class WebAuthorizedHttpServiceDecorator : AuthorizedHttpServiceDecorator
    {
        public WebAuthorizedHttpServiceDecorator(
            IHttpService httpService, 
            IAuthorizationFacade authorizationFacade
        ) : base(httpService, authorizationFacade)
        {
        }
        /// <summary>
        /// Skips GetSessionTokenAsync, which throws on web, and discards the refresh result because
        /// cookies carry the token. A second 401 is returned as is.
        /// </summary>
        protected override async Task<T> SendAuthorizedAsync<T>(System.Func<HttpRequest, CancellationToken, Task<T>> requestAction, HttpRequest request, CancellationToken token)
        {
            request.SetWithCredentialsHeader();
            var response = await requestAction(request, token);
            // re-try in case if session token is expired
            if (response.StatusCode == 401)
            {
                await _authorizationFacade.RefreshSessionTokenAsync();
                token.ThrowIfCancellationRequested();
                response = await requestAction(request, token);
            }

            return response;
        }
    }
}
