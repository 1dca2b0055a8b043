/*
 * Calls the Apple sign-in endpoints of the user service over HTTP and reports each call as a
 * Metronome event. Each method builds its url with CompleteUrl, sends the request inside a try
 * block and checks the response. If anything there throws, it publishes a failure event holding
 * the exception and rethrows; otherwise it publishes a success event. Registration goes through
 * the unauthorized HTTP service, while connect and evaluation use the base class's HttpService.
 * The CreateUserServiceApiException override turns this service's numeric error codes into
 * specific exception types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;

using Melretix.Metronome.Abstractions;

using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Metronome.Events.Registration.Apple;
using UserService.API.Registration.Apple.Exceptions;
using UserService.API.Registration.Apple.Models;
using UserService.API.Registration.Models;

namespace UserService.API.Registration.Apple
{
    /// <summary>
    /// A class wrapping all User AppleID Registration API functions.
    /// </summary>
    public class AppleUserRegistrationServiceApi : UserServiceApiBase, IAppleUserRegistrationService
    {
        /// <summary>
        /// Path segment placed right after the leading slash of each url this class builds.
        /// </summary>
        public const string ServiceName = "appleid-user-registration-service";

        /// <summary>
        /// Kept here because the base constructor receives only the authorized service; only
        /// RegisterWithIdTokenAsync sends through this one.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        /// <summary>
        /// The authorized service, base url and formatter go to the base class, and the
        /// unauthorized service is stored locally for registration.
        /// </summary>
        public AppleUserRegistrationServiceApi(
            string baseUrl,
            IHttpService authorizedHttpService,
            IHttpService unauthorizedHttpService,
            IDtoFormatter jsonSerializer)
            : base(baseUrl, authorizedHttpService, jsonSerializer)
        {
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        /// <summary>
        /// Posts the Apple identity token as JSON without authorization and returns the parsed
        /// RegistrationResponse. The result is assigned only inside try, so reaching the return
        /// means parsing succeeded.
        /// </summary>
        public async Task<RegistrationResponse> RegisterWithIdTokenAsync(
            string applicationName,
            string idToken,
            CancellationToken cancellationToken)
        {
            // Built before try so the failure and success events report the same url. For
            // applicationName "demo" the path is
            // /appleid-user-registration-service/registration/demo/identitytoken before
            // CompleteUrl.
            var url = CompleteUrl($"/{ServiceName}/registration/{applicationName}/identitytoken");
            RegistrationResponse result;
            try
            {
                var body = new AppleSignInRegistrationRequestBody { identityToken = idToken };
                var request = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
                // ConfigureAwait(false) lets the rest of the method resume without the captured
                // synchronization context. Cancellation and transport errors reach the catch below
                // like any other exception.
                var response = await _unauthorizedHttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwait(false);
                result = ValidateAndParseResponse<RegistrationResponse>(response, nameof(RegisterWithIdTokenAsync));
            }
            catch (Exception exception)
            {
                // Any exception, cancellation included, publishes the failure event with the same
                // url, application name and token. The bare throw then rethrows it with its
                // original stack trace.
                MetronomeManager.Publish(new AppleUserRegisterWithIdTokenCallFailed(url, applicationName, idToken, exception));
                throw;
            }

            // Published only after the request and parsing succeeded. It sits outside try, so an
            // exception from this publish is not reported as a failed call.
            MetronomeManager.Publish(new AppleUserRegisterWithIdTokenCall(url, applicationName, idToken));
            return result;
        }

        /// <summary>
        /// Posts the identity token through the base class's HttpService. Nothing is parsed: the
        /// response only goes to ValidateResponse, and the method returns no data.
        /// </summary>
        public async Task ConnectWithIdTokenAsync(
            string applicationName,
            string idToken,
            CancellationToken cancellationToken)
        {
            var url = CompleteUrl($"/{ServiceName}/connect/{applicationName}/identitytoken");
            try
            {
                var body = new AppleSignInRegistrationRequestBody { identityToken = idToken };
                var request = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
                var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwait(false);
                ValidateResponse(response, nameof(ConnectWithIdTokenAsync));
            }
            catch (Exception exception)
            {
                MetronomeManager.Publish(new AppleUserConnectWithIdTokenCallFailed(url, applicationName, idToken, exception));
                throw;
            }

            MetronomeManager.Publish(new AppleUserConnectWithIdTokenCall(url, applicationName, idToken));
        }

        /// <summary>
        /// Sends a GET for the connect evaluation of the token and returns the parsed
        /// ConnectEvaluationResponse, using the same publish-and-rethrow pattern as the other
        /// calls.
        /// </summary>
        public async Task<ConnectEvaluationResponse> EvaluateConnectWithIdTokenAsync(
            string applicationName,
            string idToken,
            CancellationToken cancellationToken)
        {
            // A GET carries no body, so the token goes in the query string; token abc gives
            // .../evaluation/identitytoken?identityToken=abc.
            var url = CompleteUrl($"/{ServiceName}/connect/{applicationName}/evaluation/identitytoken?identityToken={idToken}");
            ConnectEvaluationResponse result;
            try
            {
                var request = new HttpRequest(HttpMethod.Get, url);
                var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwait(false);
                result = ValidateAndParseResponse<ConnectEvaluationResponse>(response, nameof(EvaluateConnectWithIdTokenAsync));
            }
            catch (Exception exception)
            {
                MetronomeManager.Publish(new AppleUserEvaluateConnectWithIdTokenCallFailed(url, applicationName, idToken, exception));
                throw;
            }

            MetronomeManager.Publish(new AppleUserEvaluateConnectWithIdTokenCall(url, applicationName, idToken));
            return result;
        }

        /// <summary>
        /// Maps the code field of an error response to an exception, each built from method name,
        /// code, message, incident id and response. For example "10101" yields
        /// TokenExpiredException, while any unlisted code, null included, falls to the base
        /// implementation.
        /// </summary>
        protected override Exception CreateUserServiceApiException(
            string methodName,
            UserServiceErrorResponse errorResponse,
            HttpResponseWithStringContent response) => errorResponse.code switch
            {
                "10999" => new InternalErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10100" => new GenericClientBadRequestException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10101" => new TokenExpiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10102" => new UserBlockedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10106" => new UserDoesNotExistException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10107" => new UserReachedConnectLimitException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10108" => new LinkingDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10109" => new ConnectToItselfException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10110" => new MergeDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10111" => new MergeUserIsDisabledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "10200" => new MultiMergeException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "20100" => new TokenMalformedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "20101" => new TokenUntrustedClientException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "20102" => new TokenDoesNotContainRequiredClaimsException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                "20103" => new UnknownApplicationException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
                _ => base.CreateUserServiceApiException(methodName, errorResponse, response)
            };
    }
}
