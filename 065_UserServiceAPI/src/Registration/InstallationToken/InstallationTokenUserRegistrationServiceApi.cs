/*
 * Client for the installation-id registration service. It registers a user without any caller
 * input and refreshes an existing installation token. Both calls POST under
 * /installation-id-user-registration-service/public/v1 through the single HTTP service given to
 * the base class, parse a RegistrationResponse, and publish a Metronome event. The failure event
 * is published before the exception is rethrown; the success event is published after the call
 * succeeds. Its error codes are text keys rather than numbers, and the override at the end turns
 * them into typed exceptions.
 */
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using System.Threading;
using UserService.API.Exceptions.Token;
using UserService.API.Exceptions;
using System;
using System.Threading.Tasks;
using UserService.API.Metronome.Events.Registration.InstallationToken;
using Melretix.Metronome.Abstractions;
using UserService.API.Registration.Models;
using UserService.API.Registration.InstallationToken.Exceptions;
using UserService.API.Registration.InstallationToken.Models;

namespace UserService.API.Registration.InstallationToken
{
    public class InstallationTokenUserRegistrationServiceApi : UserServiceApiBase, IInstallationTokenUserRegistrationServiceApi
    {
        public const string ServiceName = "installation-id-user-registration-service";

        /// <summary>
        /// Unlike the other registration clients, this one takes a single HTTP service, and both
        /// calls use it.
        /// </summary>
        public InstallationTokenUserRegistrationServiceApi(string baseUrl, IHttpService httpService, IDtoFormatter jsonSerializer) : base(baseUrl, httpService, jsonSerializer) { }

        /// <summary>
        /// The POST carries no body, so the success and failure events hold only the URL and, on
        /// failure, the exception.
        /// </summary>
        public async Task<RegistrationResponse> RegisterAsync(CancellationToken cancellationToken)
        {
            // Computed before the try so the catch can report it; the relative path is
            // /installation-id-user-registration-service/public/v1/registration.
            var url = CompleteUrl($"/{ServiceName}/public/v1/registration");
            // Declared outside the try so it can be returned after the success event.
            RegistrationResponse registrationResponse;
            try
            {
                var httpRequest = new HttpRequest(HttpMethod.Post, url);
                // ConfigureAwait(false) lets the rest of the method continue without returning to
                // the caller's captured context.
                var httpResponse = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).ConfigureAwait(false);
                registrationResponse = ValidateAndParseResponse<RegistrationResponse>(httpResponse, nameof(RegisterAsync));
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new InstallationTokenUserRegisterCallFailed(url, ex));
                throw;
            }

            MetronomeManager.Publish(new InstallationTokenUserRegisterCall(url));
            return registrationResponse;
        }

        /// <summary>
        /// Posts the current installation token as JSON and parses the reply into the same
        /// RegistrationResponse shape that RegisterAsync returns.
        /// </summary>
        public async Task<RegistrationResponse> RefreshInstallationTokenAsync(string installationToken, CancellationToken cancellationToken)
        {
            // The relative path is
            // /installation-id-user-registration-service/public/v1/registration/refresh.
            var url = CompleteUrl($"/{ServiceName}/public/v1/registration/refresh");
            RegistrationResponse registrationResponse;
            try
            {
                var refreshInstallationTokenRequestBody = new RefreshInstallationTokenRequestBody()
                {
                    installationToken = installationToken
                };

                var httpRequest = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(refreshInstallationTokenRequestBody));
                var httpResponse = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).ConfigureAwait(false);
                registrationResponse = ValidateAndParseResponse<RegistrationResponse>(httpResponse, nameof(RefreshInstallationTokenAsync));
            }
            catch (Exception ex)
            {
                // The failure event carries the URL, the token sent and the exception; a bare
                // throw then rethrows the original exception.
                MetronomeManager.Publish(new InstallationTokenUserRefreshInstallationTokenCallFailed(url, installationToken, ex));
                throw;
            }

            // Published outside the try so that an error while publishing it is not reported as a
            // failed refresh.
            MetronomeManager.Publish(new InstallationTokenUserRefreshInstallationTokenCall(url, installationToken));
            return registrationResponse;
        }

        /// <summary>
        /// String switch cases match exactly and are case-sensitive. So "connect_limit_reached"
        /// becomes MergeLimitReachedException, while "User_Blocked" matches no case and goes to the
        /// base class's mapping.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                case "unhandled_error":
                    return new InternalErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "invalid_request":
                    return new InvalidClientInputException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "id_generation_failed":
                    return new InstallationTokenGeneratingException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                // This is the only code mapped to this service's own exception type; the rest
                // reuse shared exceptions.
                case "missing_installation_token_claims":
                    return new MissingRequiredClaimsInstallationTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "invalid_installation_token":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "user_blocked":
                    return new UserBlockedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "user_does_not_exist":
                    return new UserDoesNotExistException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "connect_limit_reached":
                    return new MergeLimitReachedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "merge_deleted_credential":
                    return new MergeDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "merge_disabled":
                    return new MergeUserIsDisabledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                default:
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }
    }
}
