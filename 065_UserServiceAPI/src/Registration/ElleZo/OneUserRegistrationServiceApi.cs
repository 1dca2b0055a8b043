/*
 * Client for the one-user registration service. It registers with an access token, connects an
 * account to a one-access token, and asks whether a connect is possible. Each call builds a path
 * under ServiceName and sends either a POST with a JSON body or a GET with the token in the query.
 * The base class checks each response and, where there is one, parses it. Each call then publishes
 * a Metronome event: a failure event before the exception is rethrown, or a success event once the
 * call is done. The override at the end turns this service's numeric error codes into typed
 * exceptions.
 */
using System;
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
using UserService.API.Metronome.Events.Registration.OneUser;
using UserService.API.Registration.Models;
using UserService.API.Registration.ElleZo.Models;

namespace UserService.API.Registration.ElleZo
{
    public class OneUserRegistrationServiceApi : UserServiceApiBase, IOneUserRegistrationService
    {
        public const string ServiceName = "one-user-registration-service";
        /// <summary>
        /// Used only by RegisterAsync; ConnectAsync and EvaluateConnectAsync go through the base
        /// class's HttpService instead.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        /// <summary>
        /// The authorized HTTP service and the formatter are handed to the base class; only the
        /// unauthorized service is stored here.
        /// </summary>
        public OneUserRegistrationServiceApi(string baseUrl, IHttpService authorizedHttpService, IHttpService unauthorizedHttpService, IDtoFormatter jsonSerializer)
            : base(baseUrl, authorizedHttpService, jsonSerializer)
        {
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        public async Task<RegistrationResponse> RegisterAsync(string accessToken, CancellationToken cancellationToken)
        {
            // Computed before the try so the catch can put the URL into the failure event; the
            // relative path here is /one-user-registration-service/registration.
            var url = CompleteUrl($"/{ServiceName}/registration");
            // Declared outside the try so the parsed result can be returned after the success
            // event is published.
            RegistrationResponse registrationResponse;
            try
            {
                var registrationRequest = new RegistrationRequestBody()
                {
                    accessToken = accessToken
                };
                // The body object is serialized with the base class's DtoFormatter and attached to
                // the POST as JSON content.
                var httpRequest = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(registrationRequest));
                // Transport errors pass through WrapWithApiExceptionsAsync, which is given the
                // request URL, before the catch below sees them.
                var httpResponse = await _unauthorizedHttpService.GetStringResponseAsync(httpRequest, cancellationToken).WrapWithApiExceptionsAsync(httpRequest.Url).ConfigureAwaitSafe(false);
                // The label passed here reads "ElleZo RegisterAsync"; if checking or parsing
                // throws, nothing is assigned and the catch runs.
                registrationResponse = ValidateAndParseResponse<RegistrationResponse>(httpResponse, $"ElleZo {nameof(RegisterAsync)}");
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new OneUserRegisterCallFailed(url, accessToken, ex));
                // A bare throw rethrows the same exception with its stack trace once the failure
                // event has gone out.
                throw;
            }

            // Published outside the try so that an error while publishing the success event is not
            // also reported as a failed call.
            MetronomeManager.Publish(new OneUserRegisterCall(url, accessToken));
            return registrationResponse;
        }

        /// <summary>
        /// Returns no data: the response is only validated, never parsed into a model.
        /// </summary>
        public async Task ConnectAsync(string oneAccessToken, CancellationToken cancellationToken)
        {
            // The relative path is /one-user-registration-service/v2/connect.
            var url = CompleteUrl($"/{ServiceName}/v2/connect");
            try
            {
                var connectRequest = new ConnectRequestBody()
                {
                    oneAccessToken = oneAccessToken
                };

                var httpRequest = new HttpRequest(HttpMethod.Post, url).WithJsonContent(DtoFormatter.Serialize(connectRequest));
                HttpResponseWithStringContent response = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).WrapWithApiExceptionsAsync(httpRequest.Url).ConfigureAwaitSafe(false);
                ValidateResponse(response, $"ElleZo {nameof(ConnectAsync)}");
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new OneUserConnectCallFailed(url, oneAccessToken, ex));
                throw;
            }

            MetronomeManager.Publish(new OneUserConnectCall(url, oneAccessToken));
        }

        /// <summary>
        /// Sent as a GET with no body, so the token can reach the server only through the query
        /// string.
        /// </summary>
        public async Task<ConnectEvaluationResponse> EvaluateConnectAsync(string oneAccessToken, CancellationToken cancellationToken)
        {
            // The token travels in the query string escaped, so reserved characters reach the
            // server intact.
            var url = CompleteUrl($"/{ServiceName}/v2/connect/evaluation?oneAccessToken={Uri.EscapeDataString(oneAccessToken)}");
            // Declared outside the try so it can be returned after the success event.
            ConnectEvaluationResponse getConnectEvaluationResponse;
            try
            {
                var httpRequest = new HttpRequest(HttpMethod.Get, url);
                var httpResponse = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken).WrapWithApiExceptionsAsync(httpRequest.Url).ConfigureAwaitSafe(false);
                getConnectEvaluationResponse = ValidateAndParseResponse<ConnectEvaluationResponse>(httpResponse, $"ElleZo {nameof(EvaluateConnectAsync)}");
            }
            catch (Exception ex)
            {
                MetronomeManager.Publish(new OneUserEvaluateConnectCallFailed(url, oneAccessToken, ex));
                throw;
            }
            MetronomeManager.Publish(new OneUserEvaluateConnectCall(url, oneAccessToken));
            return getConnectEvaluationResponse;
        }

        /// <summary>
        /// Codes are compared as exact strings. For example, "10101" yields InvalidTokenException,
        /// while an unlisted code such as "10103" falls through to the base class's mapping.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                case "10999":
                    return new InternalErrorException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10100":
                    return new InvalidClientInputException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                case "10101":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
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
                case "10112":
                    return new UnknownApplicationException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                // Here 10200 becomes MultiMergeException; the Google client maps the same code to
                // a different exception.
                case "10200":
                    return new MultiMergeException(methodName, errorResponse.code, errorResponse.message, errorResponse.incidentId, response);
                default:
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }
    }
}
