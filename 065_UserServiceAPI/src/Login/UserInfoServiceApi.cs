/*
 * Fetches user information with a bodyless GET to /login-service/me and parses the reply as
 * UserResponse. Unlike LoginServiceApi, it sets no credentials header and publishes no events. The
 * method's name is passed to ValidateAndParseResponse along with the response.
 */
using System.Threading;
using System.Threading.Tasks;
using Melretix.Api.Extensions;
using Melretix.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using UserService.API.Login.Models;

namespace UserService.API.Login
{
    public class UserInfoServiceApi : UserServiceApiBase, IUserInfoService
    {
        public const string ServiceName = "login-service";

        public UserInfoServiceApi(string baseUrl, IHttpService httpService, IDtoFormatter jsonSerializer)
            : base(baseUrl, httpService, jsonSerializer)
        {
        }

        public async Task<UserResponse> GetUserInfoAsync(CancellationToken cancellationToken)
        {
            HttpRequest request = new HttpRequest(HttpMethod.Get, CompleteUrl("/login-service/me"));
            HttpResponseWithStringContent response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwaitSafe(false);
            return ValidateAndParseResponse<UserResponse>(response, nameof(GetUserInfoAsync));
        }
    }
}
