/*
 * Calls the external-token endpoints of the user service and reports each call as a Metronome
 * event. Each method builds its url with CompleteUrl and sends a JSON POST inside try. On any
 * error it publishes a failure event carrying the exception and rethrows; otherwise it publishes a
 * success event. Registration uses the unauthorized HTTP service, and both connect methods use the
 * base class's HttpService. The CreateUserServiceApiException override translates this service's
 * negative error codes into exception types.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Serialization;

using Melretix.Metronome.Abstractions;
using Melretix.Threading.Tasks;

using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Metronome.Events.Registration.External;
using UserService.API.Registration.External.Exceptions;
using UserService.API.Registration.External.Models;
using UserService.API.Registration.Models;
using UserService.API.Registration.Standalone.Exceptions;

namespace UserService.API.Registration.External
{
    /// <summary>
    /// A class wrapping all User External Registration API functions.
    /// </summary>
    public class ExternalUserRegistrationApiService : UserServiceApiBase, IExternalUserRegistrationApiService
    {
        /// <summary>
        /// Path segment at the head of all three urls built in this class, so changing it moves
        /// every endpoint.
        /// </summary>
        public const string ServiceName = "external-user-registration-service";

        /// <summary>
        /// Used only by RegisterWithExternalTokenAsync; the authorized service goes to the base
        /// constructor instead.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        public ExternalUserRegistrationApiService(
            string serviceUrl,
            IHttpService authorizedHttpService,
            IHttpService unauthorizedHttpService,
            IDtoFormatter dtoFormatter)
            : base(serviceUrl, authorizedHttpService, dtoFormatter)
        {
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        /// <summary>
        /// Returns a token with a registered user that can be used for all other services.
        /// </summary>
        public async Task<RegistrationResponse> RegisterWithExternalTokenAsync(
            string externalToken,
            CancellationToken cancellationToken)
        {
            // Built before try so both events report the same url, e.g.
            // /external-user-registration-service/public/registration/external-token before
            // CompleteUrl.
            var url = CompleteUrl($"/{ServiceName}/public/registration/external-token");
            RegistrationResponse result;
            try
            {
                // The token is the only field of the JSON body, which is posted through the
                // unauthorized service.
                var body = new ExternalUserRegistrationRequestBody { externalToken = externalToken };
                var request = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
                // Uses ConfigureAwaitSafe from Melretix.Threading.Tasks, passing false, where the
                // Apple service calls ConfigureAwait.
                var response = await _unauthorizedHttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwaitSafe(false);
                // The result is assigned only here, so reaching the return after the catch means
                // parsing succeeded.
                result = ValidateAndParseResponse<RegistrationResponse>(response, nameof(RegisterWithExternalTokenAsync));
            }
            catch (Exception exception)
            {
                // Every exception, cancellation included, publishes the failure event with url and
                // token. The bare throw keeps the original stack trace for the caller.
                MetronomeManager.Publish(new ExternalUserRegisterWithExternalTokenCallFailed(url, externalToken, exception));
                throw;
            }

            // This sits outside try, so it runs only after validation succeeded, and an exception
            // it throws is not reported as a call failure.
            MetronomeManager.Publish(new ExternalUserRegisterWithExternalTokenCall(url, externalToken));
            return result;
        }

        /// <summary>
        /// Connects an external token with a registered user.
        /// </summary>
        public async Task<ConnectResponse> ConnectWithExternalTokenAsync(
            string externalToken,
            CancellationToken cancellationToken)
        {
            // Built before try for both events; this yields {ServiceName}/public/v2/connect before
            // CompleteUrl.
            var url = CompleteUrl($"{ServiceName}/public/v2/connect");
            ConnectResponse result;
            try
            {
                var body = new ConnectWithExternalTokenRequestBody { externalToken = externalToken };
                var request = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
                // Sent through the base class's HttpService rather than the unauthorized service.
                var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwaitSafe(false);
                // Parses the body into ConnectResponse, which the method returns after the success
                // event.
                result = ValidateAndParseResponse<ConnectResponse>(response, nameof(ConnectWithExternalTokenAsync));
            }
            catch (Exception exception)
            {
                // Published with externalToken as its value; the same event types also serve
                // ConnectWithExternalIdAsync.
                MetronomeManager.Publish(new ExternalUserConnectCallFailed(url, externalToken, exception));
                throw;
            }

            MetronomeManager.Publish(new ExternalUserConnectCall(url, externalToken));
            return result;
        }

        /// <summary>
        /// Connects an external identifier with a registered user.
        /// </summary>
        public async Task ConnectWithExternalIdAsync(
            string externalId,
            CancellationToken cancellationToken)
        {
            // Targets the unversioned connect path, while ConnectWithExternalTokenAsync uses the
            // v2 one.
            var url = CompleteUrl($"{ServiceName}/public/connect");
            try
            {
                var body = new ConnectWithExternalIdRequestBody { externalId = externalId };
                var request = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(body));
                var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwaitSafe(false);
                // No content is parsed: the response only goes to ValidateResponse, so this method
                // returns nothing.
                ValidateResponse(response, nameof(ConnectWithExternalIdAsync));
            }
            catch (Exception exception)
            {
                // Here the external id, not a token, fills the event's value slot before the
                // exception is rethrown.
                MetronomeManager.Publish(new ExternalUserConnectCallFailed(url, externalId, exception));
                throw;
            }

            MetronomeManager.Publish(new ExternalUserConnectCall(url, externalId));
        }

        /// <summary>
        /// Maps this service's negative error codes to exception types, each built from method
        /// name, code, message, incident id and response. For example "-315008" yields
        /// UserSessionDoesNotExist, while any unlisted code, null included, goes to the base
        /// implementation. These codes differ from the Apple service's, so each service keeps its
        /// own override.
        /// </summary>
        protected override Exception CreateUserServiceApiException(
            string methodName,
            UserServiceErrorResponse errorResponse,
            Telrania.Http.Response.HttpResponseWithStringContent response) => errorResponse.code switch
        {
            "-1" => new InternalErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315001" => new UserDoesNotExistException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315002" => new MergeLimitReachedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315003" => new UserStatusInactiveException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315004" => new MergeDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315005" => new CredentialAlreadyLinkedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315006" => new LinkingDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315007" => new ConnectToItselfException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315008" => new UserSessionDoesNotExist(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315009" => new MergeUserIsDisabledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315010" => new MergeServiceException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315011" => new RegistrationServiceException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315012" => new LoginTokenGeneratingException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315013" => new InstallationTokenGeneratingException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            "-315014" => new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response),
            _ => base.CreateUserServiceApiException(methodName, errorResponse, response)
        };
    }
}
