/*
 * Posts login and refresh requests to the login service and turns the service's error codes into
 * typed exceptions. Each public method validates its input, builds a request body from the client
 * information, sends it through one of two helpers, and publishes either a success event or a
 * failure event through MetronomeManager. The mobile variants go through
 * SendForLoginResponseAsync, which parses both tokens from the body and gives each an expiry read
 * from a TTL response header. The web variants go through SendRequestWithCookiesAllowed, which
 * sets the with-credentials header and returns nothing beyond checking the response.
 * CreateUserServiceApiException compares the methodName strings these methods pass down.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Api.Extensions;
using Melretix.Metronome.Abstractions;
using Melretix.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Extensions;
using UserService.API.Login.Models;
using UserService.API.Metronome.Events.LoginService;

namespace UserService.API.Login
{
    public class LoginServiceApi : UserServiceApiBase, ILoginService
    {
        public const string ServiceName = "login-service";
        /// <summary>
        /// These paths are relative and are passed to CompleteUrl before sending; with ServiceName
        /// as it stands, LoginPath is "/login-service/v2/login/mobile".
        /// </summary>
        private const string LoginPath = "/" + ServiceName + "/v2/login/mobile";
        private const string WebLoginPath = "/" + ServiceName + "/v2/login/web";
        private const string RefreshPath = "/" + ServiceName + "/v2/refresh/mobile";
        private const string WebRefreshPath = "/" + ServiceName + "/v2/refresh/web";
        /// <summary>
        /// Names of response headers that carry a token lifetime in seconds; GetTokenExpirationTime
        /// reads the first for the session token and the second for the refresh token.
        /// </summary>
        private const string CookieHeader = "X-SessionToken-Ttl";
        private const string RefreshCookieHeader = "X-RefreshToken-Ttl";

        public LoginServiceApi(string baseUrl, IHttpService httpService, IDtoFormatter jsonSerializer)
            : base(baseUrl, httpService, jsonSerializer)
        {
        }

        /// <summary>
        /// Posts the login token to the web login path with the with-credentials header set. No
        /// tokens come back: the call either completes or throws. Validation runs inside the try,
        /// so a null or empty token or bad client information also publishes LoginWebCallFailed
        /// before the exception is rethrown.
        /// </summary>
        public async Task LoginWebAsync(string loginToken, ClientInformationRequestParameters clientInformation, CancellationToken cancellationToken)
        {
            var url = WebLoginPath;
            try
            {
                if (string.IsNullOrEmpty(loginToken))
                {
                    throw new ArgumentNullException(nameof(loginToken));
                }

                ValidateClientInformation(clientInformation);

                var request = new LoginRequestBody(loginToken, clientInformation);
                await SendRequestWithCookiesAllowed(url, nameof(LoginWebAsync), request, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception e)
            {
                MetronomeManager.Publish(new LoginWebCallFailed(url, loginToken, clientInformation, e));
                // A bare throw rethrows the caught exception with its original stack trace, so
                // callers see the same exception object the failure event carries.
                throw;
            }

            // This is reached only when the try finished without an exception, so one call never
            // publishes both the success and the failure event.
            MetronomeManager.Publish(new LoginWebCall(url, loginToken, clientInformation));
        }

        /// <summary>
        /// Mobile login returns the session and refresh tokens parsed from the response body, each
        /// with an expiry derived from its TTL header.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string loginToken, ClientInformationRequestParameters clientInformation, CancellationToken cancellationToken)
        {
            var url = LoginPath;
            LoginResponse loginResponse;
            try
            {
                // An empty string is rejected the same way as null, and both raise
                // ArgumentNullException.
                if (string.IsNullOrEmpty(loginToken))
                {
                    throw new ArgumentNullException(nameof(loginToken));
                }

                ValidateClientInformation(clientInformation);

                var request = new LoginRequestBody(loginToken, clientInformation);
                loginResponse = await SendForLoginResponseAsync(url, nameof(LoginAsync), request, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception e)
            {
                MetronomeManager.Publish(new LoginCallFailed(url, loginToken, clientInformation, e));
                throw;
            }

            MetronomeManager.Publish(new LoginCall(url, loginToken, clientInformation));
            return loginResponse;
        }

        /// <summary>
        /// Follows the same flow as LoginAsync but sends a RefreshRequestBody carrying the refresh
        /// token. Because methodName is nameof(RefreshAsync), error code 10101 maps to
        /// TokenExpiredException here rather than LoginTokenExpiredException.
        /// </summary>
        public async Task<LoginResponse> RefreshAsync(string refreshToken, ClientInformationRequestParameters clientInformation, CancellationToken cancellationToken)
        {
            var url = RefreshPath;
            LoginResponse loginResponse;
            try
            {
                if (string.IsNullOrEmpty(refreshToken))
                {
                    throw new ArgumentNullException(nameof(refreshToken));
                }

                ValidateClientInformation(clientInformation);

                var request = new RefreshRequestBody(refreshToken, clientInformation);
                loginResponse = await SendForLoginResponseAsync(url, nameof(RefreshAsync), request, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception e)
            {
                MetronomeManager.Publish(new RefreshCallFailed(url, refreshToken, clientInformation, e));
                throw;
            }

            MetronomeManager.Publish(new RefreshCall(url, refreshToken, clientInformation));
            return loginResponse;
        }

        /// <summary>
        /// Web refresh takes no token argument and puts only the client information in the body.
        /// Like LoginWebAsync, the request carries the with-credentials header and nothing is
        /// parsed from the reply.
        /// </summary>
        public async Task RefreshWebAsync(ClientInformationRequestParameters clientInformation, CancellationToken cancellationToken)
        {
            var url = WebRefreshPath;
            try
            {
                ValidateClientInformation(clientInformation);

                var request = new WebRefreshRequestBody(clientInformation);
                await SendRequestWithCookiesAllowed(url, nameof(RefreshWebAsync), request, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (Exception e)
            {
                MetronomeManager.Publish(new RefreshWebCallFailed(url, clientInformation, e));
                throw;
            }

            MetronomeManager.Publish(new RefreshWebCall(url, clientInformation));
        }

        /// <summary>
        /// Builds a POST whose JSON content is the DtoFormatter serialization of the body and
        /// returns the raw string response. Exceptions from GetStringResponseAsync are passed
        /// through WrapWithApiExceptionsAsync together with the request URL. Checking the response
        /// is left to the caller.
        /// </summary>
        private async Task<HttpResponseWithStringContent> SendBaseAsync(string url, object requestBody, CancellationToken cancellationToken)
        {
            HttpRequest request = new HttpRequest(HttpMethod.Post, CompleteUrl(url))
                .WithJsonContent(DtoFormatter.Serialize(requestBody));
            
            HttpResponseWithStringContent response = await HttpService.GetStringResponseAsync(request, cancellationToken).WrapWithApiExceptionsAsync(request.Url).ConfigureAwaitSafe(false);
            return response;
        }

        private async Task<LoginResponse> SendForLoginResponseAsync(string url, string methodName, object requestBody, CancellationToken cancellationToken)
        {
            HttpResponseWithStringContent response = await SendBaseAsync(url, requestBody, cancellationToken);
            // The body is parsed into ResponseBody before any header is read. methodName is the
            // string CreateUserServiceApiException compares for code 10101.
            var res = ValidateAndParseResponse<ResponseBody>(response, methodName);

            // Expiry times are computed here, after the response has arrived, so each lifetime
            // counts from when the response was received and not from when the request was sent.
            var sessionTokenExpirationTime = GetTokenExpirationTime(CookieHeader, response);
            var refreshTokenExpirationTime = GetTokenExpirationTime(RefreshCookieHeader, response);

            return new LoginResponse
            {
                SessionToken = new Token(res.sessionToken, sessionTokenExpirationTime),
                RefreshToken = new Token(res.refreshToken, refreshTokenExpirationTime)
            };
        }

        /// <summary>
        /// Sends the same POST as SendBaseAsync but adds SetWithCredentialsHeader. The response
        /// body is never parsed; it is only passed to ValidateResponse along with methodName.
        /// </summary>
        private async Task SendRequestWithCookiesAllowed(string url, string methodName, object requestBody, CancellationToken cancellationToken)
        {
            HttpRequest request = new HttpRequest(HttpMethod.Post, CompleteUrl(url))
                .WithJsonContent(DtoFormatter.Serialize(requestBody));
            request.SetWithCredentialsHeader();

            HttpResponseWithStringContent response = await HttpService.GetStringResponseAsync(request, cancellationToken).WrapWithApiExceptionsAsync(request.Url).ConfigureAwaitSafe(false);
            ValidateResponse(response, methodName);
        }

        /// <summary>
        /// Turns a TTL header into an absolute UTC time. If the header reads "3600" and the current
        /// time is T, the result is T plus one hour. Only the first header value is used. When the
        /// header is missing, the value is null or not numeric, the parse fails and the token is
        /// treated as never expiring (DateTime.MaxValue). The parse uses the current culture's
        /// number format. A negative value such as "-30" yields a time already in the past, and a
        /// value beyond the DateTime range makes AddSeconds throw ArgumentOutOfRangeException.
        /// </summary>
        private static DateTime GetTokenExpirationTime(string ttlHeaderName, HttpResponse response)
        {
            response.TryGetHeader(ttlHeaderName, out var sessionTokenExpirationTimeHeaderValues);

            if (!double.TryParse(sessionTokenExpirationTimeHeaderValues?.FirstOrDefault(), out var sessionTokenExpirationTime))
            {
                return DateTime.MaxValue;
            }

            return DateTime.UtcNow.AddSeconds(sessionTokenExpirationTime);
        }

        /// <summary>
        /// Null client information raises ArgumentNullException. Otherwise the first empty field,
        /// in Validate's checking order, is named in an ArgumentException: for example, an empty
        /// timeZone with all earlier fields set gives "Missing required field 'timeZone' in
        /// parameters.".
        /// </summary>
        private static void ValidateClientInformation(ClientInformationRequestParameters clientInformation)
        {
            if (clientInformation == null)
            {
                throw new ArgumentNullException(nameof(clientInformation));
            }

            if (!clientInformation.Validate(out var missingParameter))
            {
                throw new ArgumentException($"Missing required field '{missingParameter}' in parameters.", nameof(clientInformation));
            }
        }

        /// <summary>
        /// Maps the service's string error code to a typed exception that carries methodName, code,
        /// message, incidentId and the raw response. Codes 10102, 10115 and 10117 also carry
        /// supportToken.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                // 10999 - Unhandled exception
                case "10999":
                    return new UnhandledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10100 - Technical exception (4xx)
                case "10100":
                    return new InvalidClientInputException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10101 - Token expired
                case "10101":
                    // Code 10101 is split by caller: the two login methods get
                    // LoginTokenExpiredException, and any other methodName, such as those of
                    // RefreshAsync and RefreshWebAsync, gets TokenExpiredException. nameof keeps
                    // this comparison in step if those methods are renamed.
                    if ((methodName == nameof(LoginAsync)) || (methodName == nameof(LoginWebAsync)))
                    {
                        return new LoginTokenExpiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                    }

                    return new TokenExpiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10102 - User banned
                case "10102":
                    return new UserIsBannedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId,
                        errorResponse.supportToken, response);

                // 10103 - Restricted login
                case "10103":
                    return new RestrictedLoginException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10104 - Invalid token
                case "10104":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10105 - DC mismatch
                case "10105":
                    return new DataCenterMismatchException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10106 - Last login data not found
                case "10106":
                    return new LastLoginDataNotFoundException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10107 - Unknown client type
                case "10107":
                    return new UnknownClientTypeException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10108 - Unsupported client version
                case "10108":
                    return new UnsupportedClientVersionException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10109 - Invalid time zone format
                case "10109":
                    return new InvalidTimeZoneFormatException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10110 - Invalid language format
                case "10110":
                    return new InvalidLanguageFormatException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10111 - Unknown platform type name
                case "10111":
                    return new UnknownPlatformTypeNameException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10112 - Unknown container type name
                case "10112":
                    return new UnknownContainerTypeNameException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10113 - Unknown market type name
                case "10113":
                    return new UnknownMarketTypeNameException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10114 - User Is Deleted
                case "10114":
                    return new UserIsDeletedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10115 - User Is Self Excluded
                case "10115":
                    return new UserIsSelfExcludedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, errorResponse.supportToken, response);

                // 10116 - Consent Is Required
                case "10116":
                    return new ConsentRequiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // 10117 - Consent Is Declined
                case "10117":
                    return new ConsentDeclinedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, errorResponse.supportToken, response);

                default:
                    // Any code not listed above, including a null code, goes to the base class
                    // mapping.
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }
    }
}
