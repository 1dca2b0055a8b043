/*
 * HTTP client for a remote Facebook registration service, offering three operations (register,
 * connect, evaluate a connect), each with three token forms: access token, signed request and
 * limited-login token sent as an OpenID token. Every public method builds a path, turns it into a
 * request through CreateRequest, sends it through one of the private SendRequestAsync overloads,
 * and publishes a success or a failure event through MetronomeManager. A failure event is
 * published before the exception is rethrown, while the success event follows only a completed
 * call. Register calls go through the unauthorized HTTP service given to the constructor, while
 * connect and evaluate calls use the base class HttpService. Service error codes are turned into
 * specific exception types by the CreateUserServiceApiException override.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using Melretix.Api.Extensions;
using Melretix.Metronome.Abstractions;

using Melretix.Threading.Tasks;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Metronome.Events.Registration.Facebook;
using UserService.API.Registration.Facebook.Exceptions;
using UserService.API.Registration.Facebook.Models;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.Facebook
{
    public class FacebookUserRegistrationServiceApi : UserServiceApiBase, IFacebookUserRegistrationService
    {
        /// <summary>
        /// Equals the first path segment of every URL built in this class, though the URLs spell
        /// the segment out instead of using this constant.
        /// </summary>
        public const string ServiceName = "facebook-user-registration-service";

        /// <summary>
        /// Used only by the three Register methods; connect and evaluate calls use the base class
        /// HttpService instead.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        /// <summary>
        /// authorizedHttpService, baseUrl and jsonSerializer go to the base class; only the
        /// unauthorized service is kept here.
        /// </summary>
        public FacebookUserRegistrationServiceApi(string baseUrl, IHttpService authorizedHttpService, IHttpService unauthorizedHttpService,
            IDtoFormatter jsonSerializer) : base(baseUrl, authorizedHttpService, jsonSerializer)
        {
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        /// <summary>
        /// Authorization: None
        /// </summary>
        public async Task<RegistrationResponse> RegisterWithAccessTokenAsync(string applicationName, string facebookAccessToken, CancellationToken cancellationToken)
        {
            // The application name is placed into the path as given, so "app" yields
            // /facebook-user-registration-service/registration/app/accesstoken, which
            // CreateRequest then completes into a full URL.
            var url = $"/facebook-user-registration-service/registration/{applicationName}/accesstoken";

            // Declared outside the try so the value can be returned after the success event, which
            // is published outside the try.
            RegistrationResponse response;

            // The try also covers building and serializing the body, so a failure there publishes
            // the failure event as well, not only a failed send.
            try
            {
                var body = new AccessTokenRegistrationRequestBody { facebookAccessToken = facebookAccessToken };

                var request = CreateRequest(url, HttpMethod.Post, body);

                // Sends via the unauthorized service and parses the reply into
                // RegistrationResponse; the method name string is handed to response validation.
                response = await SendRequestAsync<RegistrationResponse>(request, _unauthorizedHttpService, "Facebook RegisterWithAccessTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                // The event receives the completed URL, application name, token and exception; the
                // bare throw afterwards rethrows the same exception with its stack trace.
                MetronomeManager.Publish(new FacebookUserRegisterWithAccessTokenCallFailed(CompleteUrl(url), applicationName, facebookAccessToken, ex));
                throw;
            }

            // Placed outside the try, so an exception thrown while publishing this event does not
            // also trigger the failure event.
            MetronomeManager.Publish(new FacebookUserRegisterWithAccessTokenCall(CompleteUrl(url), applicationName, facebookAccessToken));

            return response;
        }

        /// <summary>
        /// Authorization: None
        /// </summary>
        public async Task<RegistrationResponse> RegisterWithSignedRequestAsync(string applicationName, string facebookSignedRequest, CancellationToken cancellationToken)
        {
            // Same flow as RegisterWithAccessTokenAsync, except the path ends in signedrequest and
            // the body carries facebookSignedRequest.
            var url = $"/facebook-user-registration-service/registration/{applicationName}/signedrequest";

            RegistrationResponse response;

            try
            {
                var body = new SignedRequestRegistrationRequestBody { facebookSignedRequest = facebookSignedRequest };

                var request = CreateRequest(url, HttpMethod.Post, body);

                response = await SendRequestAsync<RegistrationResponse>(request, _unauthorizedHttpService, "Facebook RegisterWithSignedRequestAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserRegisterWithSignedRequestCallFailed(CompleteUrl(url), applicationName, facebookSignedRequest, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserRegisterWithSignedRequestCall(CompleteUrl(url), applicationName, facebookSignedRequest));

            return response;
        }

        /// <summary>
        /// Authorization: None
        /// </summary>
        public async Task<RegistrationResponse> RegisterWithLimitedLoginTokenAsync(string applicationName, string limitedLoginToken, CancellationToken cancellationToken)
        {
            // Same flow as the other Register methods, but the path ends in openid and the token
            // travels in the body as facebookOpenIdToken.
            var url = $"/facebook-user-registration-service/registration/{applicationName}/openid";

            RegistrationResponse response;

            try
            {
                var body = new LimitedLoginRegistrationRequestBody { facebookOpenIdToken = limitedLoginToken };

                var request = CreateRequest(url, HttpMethod.Post, body);

                response = await SendRequestAsync<RegistrationResponse>(request, _unauthorizedHttpService, "Facebook RegisterWithLimitedLoginTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserRegisterWithLimitedLoginTokenCallFailed(CompleteUrl(url), applicationName, limitedLoginToken, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserRegisterWithLimitedLoginTokenCall(CompleteUrl(url), applicationName, limitedLoginToken));

            return response;
        }




        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task ConnectWithAccessTokenAsync(string applicationName, string facebookAccessToken, CancellationToken cancellationToken)
        {
            // Connect paths sit under v2; no response body is parsed, so the task only signals
            // completion or throws.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/accesstoken";

            try
            {
                var body = new AccessTokenConnectRequestBody { facebookAccessToken = facebookAccessToken };

                var request = CreateRequest(url, HttpMethod.Post, body);

                // The non-generic overload only validates the response; it goes through the base
                // HttpService, not the unauthorized one.
                await SendRequestAsync(request, HttpService, "Facebook ConnectWithAccessTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserConnectWithAccessTokenCallFailed(CompleteUrl(url), applicationName, facebookAccessToken, ex));
                throw;
            }

            // Published only after validation succeeded; no result is returned to the caller.
            MetronomeManager.Publish(new FacebookUserConnectWithAccessTokenCall(CompleteUrl(url), applicationName, facebookAccessToken));
        }

        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task ConnectWithSignedRequestAsync(string applicationName, string facebookSignedRequest, CancellationToken cancellationToken)
        {
            // Same flow as ConnectWithAccessTokenAsync, with a signedrequest path and a
            // facebookSignedRequest body.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/signedrequest";

            try
            {
                var body = new SignedRequestConnectRequestBody { facebookSignedRequest = facebookSignedRequest };

                var request = CreateRequest(url, HttpMethod.Post, body);

                await SendRequestAsync(request, HttpService, "Facebook ConnectWithSignedRequestAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserConnectWithSignedRequestCallFailed(CompleteUrl(url), applicationName, facebookSignedRequest, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserConnectWithSignedRequestCall(CompleteUrl(url), applicationName, facebookSignedRequest));
        }

        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task ConnectWithLimitedLoginTokenAsync(string applicationName, string limitedLoginToken, CancellationToken cancellationToken)
        {
            // Same flow as the other Connect methods; the limited-login token is sent as
            // facebookOpenIdToken to the openid path.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/openid";

            try
            {
                var body = new LimitedLoginConnectRequestBody { facebookOpenIdToken = limitedLoginToken };

                var request = CreateRequest(url, HttpMethod.Post, body);

                await SendRequestAsync(request, HttpService, "Facebook ConnectWithLimitedLoginTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserConnectWithLimitedLoginTokenCallFailed(CompleteUrl(url), applicationName, limitedLoginToken, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserConnectWithLimitedLoginTokenCall(CompleteUrl(url), applicationName, limitedLoginToken));
        }




        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task<ConnectEvaluationResponse> EvaluateConnectWithAccessTokenAsync(string applicationName, string facebookAccessToken, CancellationToken cancellationToken)
        {
            // Evaluation is a GET with the token in the query string as facebookAccessToken; the
            // same string, query included, is reported in both events.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/evaluation/accesstoken?facebookAccessToken={facebookAccessToken}";

            ConnectEvaluationResponse response;

            try
            {
                // No body is passed, so CreateRequest leaves the request without JSON content.
                var request = CreateRequest(url, HttpMethod.Get);

                response = await SendRequestAsync<ConnectEvaluationResponse>(request, HttpService, "Facebook EvaluateConnectWithAccessTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserEvaluateConnectWithAccessTokenCallFailed(CompleteUrl(url), applicationName, facebookAccessToken, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserEvaluateConnectWithAccessTokenCall(CompleteUrl(url), applicationName, facebookAccessToken));

            return response;
        }

        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task<ConnectEvaluationResponse> EvaluateConnectWithSignedRequestAsync(string applicationName, string facebookSignedRequest, CancellationToken cancellationToken)
        {
            // Like the access-token evaluation, but the query parameter is facebookSignedRequest.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/evaluation/signedrequest?facebookSignedRequest={facebookSignedRequest}";

            ConnectEvaluationResponse response;

            try
            {
                var request = CreateRequest(url, HttpMethod.Get);

                response = await SendRequestAsync<ConnectEvaluationResponse>(request, HttpService, "Facebook EvaluateConnectWithSignedRequestAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserEvaluateConnectWithSignedRequestCallFailed(CompleteUrl(url), applicationName, facebookSignedRequest, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserEvaluateConnectWithSignedRequestCall(CompleteUrl(url), applicationName, facebookSignedRequest));

            return response;
        }

        /// <summary>
        /// Authorization: User
        /// </summary>
        public async Task<ConnectEvaluationResponse> EvaluateConnectWithLimitedLoginTokenAsync(string applicationName, string limitedLoginToken, CancellationToken cancellationToken)
        {
            // The limited-login token goes into the query parameter facebookOpenIdToken, matching
            // the body field name used by the openid register and connect calls.
            var url = $"/facebook-user-registration-service/v2/connect/{applicationName}/evaluation/openid?facebookOpenIdToken={limitedLoginToken}";

            ConnectEvaluationResponse response;

            try
            {
                var request = CreateRequest(url, HttpMethod.Get);

                response = await SendRequestAsync<ConnectEvaluationResponse>(request, HttpService, "Facebook EvaluateConnectWithLimitedLoginTokenAsync", cancellationToken)
                    .ConfigureAwaitSafe(false);
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new FacebookUserEvaluateConnectWithLimitedLoginTokenCallFailed(CompleteUrl(url), applicationName, limitedLoginToken, ex));
                throw;
            }

            MetronomeManager.Publish(new FacebookUserEvaluateConnectWithLimitedLoginTokenCall(CompleteUrl(url), applicationName, limitedLoginToken));

            return response;
        }




        /// <summary>
        /// Maps the service error code to an exception by exact string match; for example code
        /// "10104" gives ConnectedWithDifferentFacebookAccountException. A code not listed, or a
        /// null code (which matches no case), falls through to the base implementation.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                case "10100":
                    return new FailedToParseTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10101":
                    return new TokenExpiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10102":
                    return new UserBlockedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10103":
                    return new FacebookApiErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10104":
                    return new ConnectedWithDifferentFacebookAccountException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10105":
                    return new UserDataInconsistencyException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10106":
                    return new UserDoesNotExistException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10107":
                    return new UserReachedConnectLimitException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10108":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10109":
                    return new ApplicationNotFoundException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10110":
                    return new LinkingDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10111":
                    return new ConnectToItselfException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10112":
                    return new MergeDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "10113":
                    return new MergeUserIsDisabledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                // Codes in the 20100 range map to a separate group of exception types from the
                // 10100 range above.
                case "20100":
                    return new RetryableFacebookErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "20101":
                    return new FacebookInvalidAuthenticationException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "20102":
                    return new MissingFacebookPermissionException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);

                case "20103":
                    return new CredentialAlreadyLinkedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
            }

            // Reached for every code without a case above, so the base class decides the exception
            // type for those.
            return base.CreateUserServiceApiException(methodName, errorResponse, response);
        }

        /// <summary>
        /// Awaits the string response, passing the task through WrapWithApiExceptionsAsync with the
        /// request URL, then runs ValidateResponse with the method name; nothing is parsed or
        /// returned.
        /// </summary>
        private async Task SendRequestAsync(HttpRequest request, IHttpService httpService, string methodName, CancellationToken cancellationToken)
        {
            var response = await httpService.GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(request.Url)
                .ConfigureAwaitSafe(false);

            ValidateResponse(response, methodName);
        }

        /// <summary>
        /// Same send path as the non-generic overload, but ValidateAndParseResponse both checks the
        /// response and turns it into T.
        /// </summary>
        private async Task<T> SendRequestAsync<T>(HttpRequest request, IHttpService httpService, string methodName, CancellationToken cancellationToken)
        {
            var response = await httpService.GetStringResponseAsync(request, cancellationToken)
                .WrapWithApiExceptionsAsync(request.Url)
                .ConfigureAwaitSafe(false);

            return ValidateAndParseResponse<T>(response, methodName);
        }

        /// <summary>
        /// Builds the request against CompleteUrl(url), the same value every event reports, so
        /// event URLs match the request URLs; a null body is how the GET evaluation calls get no
        /// content.
        /// </summary>
        private HttpRequest CreateRequest(string url, HttpMethod httpMethod, object requestBody = null)
        {
            var request = new HttpRequest(httpMethod, CompleteUrl(url));

            if (requestBody != null)
            {
                // The body is serialized with the base DtoFormatter, and the request returned by
                // WithJsonContent is assigned back to request.
                request = request.WithJsonContent(DtoFormatter.Serialize(requestBody));
            }

            return request;
        }
    }
}
