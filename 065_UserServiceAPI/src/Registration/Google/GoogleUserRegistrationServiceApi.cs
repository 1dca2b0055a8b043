/*
 * Client for the Google user registration service. It registers with a Google ID token, connects
 * an account to one, and asks whether such a connect is possible, each under a caller-given
 * application name. Registration goes through the unauthorized HTTP service held here, while
 * connect and evaluation use the base class's HttpService. Each call checks the response through
 * the base class, parses it where there is one, and publishes a Metronome event. The failure event
 * is published before the exception is rethrown; the success event is published after the call
 * completes. The override at the end maps both 10xxx and 20xxx error codes to typed exceptions.
 */
using Telrania.Http;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using Melretix.Threading.Tasks;
using System;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Metronome.Abstractions;
using UserService.API.Exceptions.Token;
using UserService.API.Metronome.Events.Registration.Google;
using UserService.API.Registration.Google.Models;
using UserService.API.Registration.Models;
using UserService.API.Exceptions;
using UserService.API.Registration.Google.Exceptions;

namespace UserService.API.Registration.Google
{
    public class GoogleUserRegistrationServiceApi : UserServiceApiBase, IGoogleUserRegistrationService
    {
        public const string ServiceName = "google-user-registration-service";
        /// <summary>
        /// Used only by RegisterWithIdTokenAsync; the connect and evaluation calls go through the
        /// base class's HttpService.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        /// <summary>
        /// The authorized service and the formatter go to the base class; only the unauthorized
        /// service is kept here.
        /// </summary>
        public GoogleUserRegistrationServiceApi(string baseUrl, IHttpService authorizedHttpService, IHttpService unauthorizedHttpService, IDtoFormatter jsonSerializer) : base(baseUrl, authorizedHttpService, jsonSerializer)
        {
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        public async Task<RegistrationResponse> RegisterWithIdTokenAsync(string applicationName, string idToken, CancellationToken cancellationToken)
        {
            // The application name is placed into the path. With applicationName "app", the
            // relative path is /google-user-registration-service/registration/app/idtoken.
            var url = CompleteUrl($"/{ServiceName}/registration/{applicationName}/idtoken");
            // Declared outside the try so it can be returned after the success event is published.
            RegistrationResponse registrationResponse;
            try
            {
                // The same body type serves registration and connect, since both endpoints take
                // only the ID token.
                var signInGoogleRegistrationRequestBody = new GoogleSignInRegistrationRequestBody()
                {
                    idToken = idToken
                };

                var httpRequest = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(signInGoogleRegistrationRequestBody));
                var httpResponse = await _unauthorizedHttpService.GetStringResponseAsync(httpRequest, cancellationToken).ConfigureAwaitSafe(false);
                // The label is the bare method name, "RegisterWithIdTokenAsync", with no service
                // prefix.
                registrationResponse = ValidateAndParseResponse<RegistrationResponse>(httpResponse, nameof(RegisterWithIdTokenAsync));
            }
            catch (Exception ex)
            {
                // The failure event carries the URL, application name, token and exception; a bare
                // throw then rethrows the original exception.
                MetronomeManager.Publish(new GoogleUserRegisterWithIdTokenCallFailed(url, applicationName, idToken, ex));
                throw;
            }

            // Published outside the try so that an error while publishing it is not reported as a
            // failed registration.
            MetronomeManager.Publish(new GoogleUserRegisterWithIdTokenCall(url, applicationName, idToken));
            return registrationResponse;
        }

        /// <summary>
        /// Returns no data: the response is only validated.
        /// </summary>
        public async Task ConnectWithIdTokenAsync(string applicationName, string idToken, CancellationToken cancellationToken)
        {
            // With applicationName "app", the relative path is
            // /google-user-registration-service/connect/app/idtoken.
            var url = CompleteUrl($"/{ServiceName}/connect/{applicationName}/idtoken");
            try
            {
                var signInGoogleConnectRequestBody = new GoogleSignInRegistrationRequestBody()
                {
                    idToken = idToken
                };

                var httpRequest = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(signInGoogleConnectRequestBody));
                HttpResponseWithStringContent response = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).ConfigureAwaitSafe(false);
                ValidateResponse(response, nameof(ConnectWithIdTokenAsync));
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new GoogleUserConnectWithIdTokenCallFailed(url, applicationName, idToken, ex));
                throw;
            }

            MetronomeManager.Publish(new GoogleUserConnectWithIdTokenCall(url, applicationName, idToken));
        }

        public async Task<ConnectEvaluationResponse> EvaluateConnectWithIdTokenAsync(string applicationName, string idToken, CancellationToken cancellationToken)
        {
            // Computed before the try so the failure event can include it; the ID token travels in
            // the query of a GET request with no body.
            var url = CompleteUrl($"/{ServiceName}/connect/{applicationName}/evaluation/idtoken?idToken={idToken}");
            ConnectEvaluationResponse getConnectEvaluationResponse;
            try
            {
                var request = new HttpRequest(HttpMethod.Get, url);
                var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwaitSafe(false);
                getConnectEvaluationResponse = ValidateAndParseResponse<ConnectEvaluationResponse>(response, nameof(EvaluateConnectWithIdTokenAsync));
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new GoogleUserEvaluateConnectWithIdTokenCallFailed(url, applicationName, idToken, ex));
                throw;
            }

            // Reached only when validation and parsing succeeded.
            MetronomeManager.Publish(new GoogleUserEvaluateConnectWithIdTokenCall(url, applicationName, idToken));
            return getConnectEvaluationResponse;
        }

        /// <summary>
        /// Codes are matched as exact strings. For example, "10101" gives TokenExpiredException
        /// here, unlike the ElleZo client, and "20101" gives TokenUntrustedClientException. Any
        /// unlisted code goes to the base class's mapping.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                case "10999":
                    return new InternalErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10100":
                    return new InvalidRequestParametersException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10101":
                    return new TokenExpiredException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10102":
                    return new UserBlockedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10106":
                    return new UserDoesNotExistException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10107":
                    return new MergeLimitReachedException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10108":
                    return new LinkingDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10109":
                    return new ConnectToItselfException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10110":
                    return new MergeDeletedCredentialException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10111":
                    return new MergeUserIsDisabledException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10200":
                    // This is the one code mapped to the Google-specific exception type.
                    return new ConnectedWithDifferentGoogleAccountException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                // The 20xxx codes cover problems with the ID token itself and with the application
                // name.
                case "20100":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "20101":
                    return new TokenUntrustedClientException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "20102":
                    return new TokenDoesNotContainRequiredClaimsException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "20103":
                    return new UnknownApplicationException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                default:
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }
    }
}
