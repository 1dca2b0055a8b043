/*
 * Client for the consents service. It saves a user's answer to one consent type and fetches the
 * consent list, both by POSTing a JSON body with the login and refresh tokens and the client type
 * and version. Responses pass through WrapWithApiExceptionsAsync and then the base validation.
 * SaveUserConsentAnswerAsync returns nothing on success, while GetConsentInfoAsync parses a
 * ConsentResponse. The override at the end turns the server's consent error codes into typed
 * exceptions and defers every other code to the base mapping.
 */
using Melretix.Api.Extensions;
using Melretix.Threading.Tasks;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http.Request;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Extensions;
using UserService.API.Login.ConsentService.Exceptions;
using UserService.API.Login.ConsentService.Models;
using UserService.API.Login.Models;

namespace UserService.API.Login.ConsentService
{
    public class ConsentServiceApi : UserServiceApiBase, IConsentServiceApi
    {
        /// <summary>
        /// Hides the base ServiceName; both request paths are built from this value.
        /// </summary>
        public new const string ServiceName = "consents";

        public ConsentServiceApi(
            string baseUrl,
            Telrania.Http.IHttpService httpService,
            Telrania.Serialization.IDtoFormatter jsonSerializer) : base(
            baseUrl,
            httpService,
            jsonSerializer)
        {
        }

        /// <returns>Task.Done when consent successfully saved</returns>
        /// <exception cref="UserServiceApiException"></exception>
        /// <exception cref="InvalidTokenException"></exception>
        public async Task SaveUserConsentAnswerAsync(
            string loginToken,
            string refreshToken,
            string consentType,
            int version,
            ClientInformationRequestParameters clientInformation,
            IDictionary<string, object> parameters,
            CancellationToken cancellationToken)
        {
            // For consentType "age" the path becomes /consents/public/age. The value is inserted
            // unescaped, so it must already be URL-safe.
            var methodPath = $"/{ServiceName}/public/{consentType}";
            // Only clientType and clientVersion are read from clientInformation, which must not be
            // null. parameters is sent as given.
            var requestBody = new ConsentRequestBody
            {
                loginToken = loginToken,
                refreshToken = refreshToken,
                parameters = parameters,
                versionId = version,
                clientType = clientInformation.clientType,
                clientVersion = clientInformation.clientVersion
            };
            var httpRequest =
                new Telrania.Http.Request.HttpRequest(Telrania.Http.Request.HttpMethod.Post,
                        CompleteUrl(methodPath))
                    .WithJsonContent(DtoFormatter.Serialize(requestBody));
            // The transport task is passed through WrapWithApiExceptionsAsync with the request URL
            // before it is awaited.
            var response = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken)
                .WrapWithApiExceptionsAsync(httpRequest.Url)
                .ConfigureAwaitSafe(false);
            // Only checks the reply and parses no body, so the method completes without a value
            // when validation passes.
            ValidateResponse(response, nameof(SaveUserConsentAnswerAsync));
        }

        public async Task<ConsentResponse> GetConsentInfoAsync(
            string loginToken,
            string refreshToken,
            ClientInformationRequestParameters clientInformation,
            CancellationToken cancellationToken)
        {
            // Uses the collection path /consents/public/, with a trailing slash, instead of a
            // per-type path.
            var methodPath = $"/{ServiceName}/public/";
            // versionId and parameters are not assigned, so they stay at their defaults, 0 and
            // null.
            var requestBody = new ConsentRequestBody
            {
                loginToken = loginToken,
                refreshToken = refreshToken,
                clientType = clientInformation.clientType,
                clientVersion = clientInformation.clientVersion
            };
            var httpRequest =
                new Telrania.Http.Request.HttpRequest(Telrania.Http.Request.HttpMethod.Post,
                        CompleteUrl(
                            methodPath))
                    .WithJsonContent(DtoFormatter.Serialize(requestBody));
            var response = await HttpService.GetStringResponseAsync(httpRequest, cancellationToken)
                .WrapWithApiExceptionsAsync(httpRequest.Url)
                .ConfigureAwaitSafe(false);
            // The returned ConsentResponse holds one ConsentDto per consent, each with its status,
            // version and parameter metadata.
            return ValidateAndParseResponse<ConsentResponse>(response, nameof(GetConsentInfoAsync));
        }

        /// <summary>
        /// Chooses the exception type from the server's code string, and each case forwards the
        /// method name, code, message, incident id and raw response. The base class decides when
        /// this runs; the method only returns the exception and never throws it.
        /// </summary>
        protected override System.Exception CreateUserServiceApiException(string methodName,
            UserServiceErrorResponse errorResponse, Telrania.Http.Response.HttpResponseWithStringContent response)
        {
            switch (errorResponse.code)
            {
                case "10999":
                    return new UnhandledException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10100":
                    return new InvalidClientInputException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                // 10101 maps to LoginTokenExpiredException, so catch clauses for
                // TokenExpiredException or TokenException also catch it.
                case "10101":
                    return new LoginTokenExpiredException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10102":
                    return new InvalidTokenException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                // Codes 10103 to 10107 and 10110 to 10111 map to the exceptions in the consent
                // service's own Exceptions namespace.
                case "10103":
                    return new ConsentApplicationNotFoundException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10104":
                    return new MissingRequiredParameterException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10105":
                    return new NotConfiguredParametersException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10106":
                    return new InvalidParameterValueException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10107":
                    return new CountryCodeException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                // The only case that also passes supportToken. ConsentType and DeclinedResourceID
                // stay null here, and callers can fill them with WithConsentData.
                case "10108":
                    return new ConsentDeclinedException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        errorResponse.supportToken,
                        response);
                case "10109":
                    return new ConsentRequiredException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10110":
                    return new ConsentAlreadyExistsException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                case "10111":
                    return new AgeOutOfRangeException(methodName,
                        errorResponse.code,
                        errorResponse.message,
                        errorResponse.incidentId,
                        response);
                // Any code not listed, such as "10200", or a null code, is handed to the base
                // mapping unchanged.
                default:
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }
    }
}
