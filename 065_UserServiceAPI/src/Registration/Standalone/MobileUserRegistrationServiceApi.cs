/*
 * Client for the mobile user registration service. Three methods register an Apple, Android or
 * Windows device by POSTing a JSON body, and three delete the matching credential with an HTTP
 * DELETE whose identifiers travel in the query string. Every public method runs its request inside
 * a try block. On an exception it publishes a failure event to MetronomeManager and rethrows;
 * otherwise it publishes a success event after the call returns. RegisterAsync and DeleteAsync
 * send through different HTTP services, and both hand the response to the base class's validation,
 * which turns non-2xx answers into exceptions through CreateUserServiceApiException.
 */
using Telrania.Http;
using Telrania.Http.Extensions;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Telrania.Serialization;
using System.Threading.Tasks;
using System;
using UserService.API.Exceptions;
using UserService.API.Exceptions.Token;
using UserService.API.Metronome.Events.Registration.Standalone;
using UserService.API.Registration.Models;
using UserService.API.Registration.Standalone.Exceptions;
using UserService.API.Registration.Standalone.Models;
using Melretix.Api;
using Melretix.Api.Exceptions;
using Melretix.Metronome.Abstractions;
using Melretix.Threading;
using CancellationToken = System.Threading.CancellationToken;

namespace UserService.API.Registration.Standalone
{
    /// <summary>
    /// Derives from UserServiceApiBase so that ValidateResponse reaches the
    /// CreateUserServiceApiException override below and maps this service's own error codes.
    /// </summary>
    public class MobileUserRegistrationServiceApi : UserServiceApiBase, IMobileUserRegistrationService
    {
        /// <summary>
        /// Equals the first path segment of every relative URL below, but those URLs repeat it as a
        /// literal, so a rename must change both places.
        /// </summary>
        public const string ServiceName = "mobile-user-registration-service";

        /// <summary>
        /// Read only by RegisterAsync, so registrations go through this service while deletions go
        /// through the base class's HttpService.
        /// </summary>
        private readonly IHttpService _unauthorizedHttpService;

        /// <summary>
        /// authorizedHttpService is handed to the base class, whose HttpService DeleteAsync sends
        /// through; jsonSerializer serializes request bodies and is used to parse responses.
        /// </summary>
        public MobileUserRegistrationServiceApi(string baseUrl, IHttpService authorizedHttpService, IHttpService unauthorizedHttpService, IDtoFormatter jsonSerializer)
            : base(baseUrl, authorizedHttpService, jsonSerializer)
        {
            // Not checked for null; a null service fails only when RegisterAsync first sends a
            // request.
            _unauthorizedHttpService = unauthorizedHttpService;
        }

        /// <summary>
        /// User registration for Apple
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="idForVendor">Identifier for Vendor</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        ///  <param name="installationToken">Installation token</param>
        public async Task<RegistrationResponse> RegistrationAppleAsync(string clientTypeName, string guid, string idForVendor, string idForAdvertiser, string installationToken, CancellationToken cancellationToken)
        {
            // CompleteUrl is applied to this path both in RegisterAsync and for the events, so the
            // request and the event carry the same URL.
            var url = "/mobile-user-registration-service/migration/registration/apple";
            // Declared outside the try so it stays in scope for the return that follows the
            // success event.
            RegistrationResponse result;

            // The body is built inside the try too, so an exception raised while building it is
            // also reported as a failed call.
            try
            {
                var body = new AppleUserRegistrationRequestBody
                {
                    clientTypeName = clientTypeName,
                    guid = guid,
                    idForVendor = idForVendor,
                    idForAdvertiser = idForAdvertiser,
                    installationToken = installationToken
                };

                // Throws for any status outside 200–299 with the exception chosen by
                // CreateUserServiceApiException, e.g. UserCredentialDoesNotExist for code -186003.
                result = await RegisterAsync(url, nameof(RegistrationAppleAsync), body, cancellationToken).ConfigureAwait(false);
            }
            catch(Exception exception)
            {
                // The failure event takes the same arguments as the success event, plus the caught
                // exception.
                MetronomeManager.Publish(new StandaloneRegistrationAppleCallFailed(CompleteUrl(url), clientTypeName, guid, idForVendor,
                    idForAdvertiser, installationToken, exception));
                // A bare throw keeps the original exception and stack trace, so callers still see
                // the mapped exception type.
                throw;
            }

            // Published outside the try, so it fires only after the response passed validation and
            // parsing, and an error from this publish is not reported as a failed call.
            MetronomeManager.Publish(new StandaloneRegistrationAppleCall(CompleteUrl(url), clientTypeName, guid, idForVendor, idForAdvertiser, installationToken));

            return result;
        }

        /// <summary>
        /// User registration for Android
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="androidId">Android ID</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        ///  <param name="installationToken">Installation token</param>
        public async Task<RegistrationResponse> RegistrationAndroidAsync(string clientTypeName, string guid, string androidId, string idForAdvertiser, string installationToken, CancellationToken cancellationToken)
        {
            // Same flow as RegistrationAppleAsync; only the path, body type and event types
            // differ, with androidId in place of idForVendor.
            var url = "/mobile-user-registration-service/migration/registration/android";
            RegistrationResponse result;

            try
            {
                var body = new AndroidRegistrationRequestBody
                {
                    clientTypeName = clientTypeName,
                    guid = guid,
                    androidId = androidId,
                    idForAdvertiser = idForAdvertiser,
                    installationToken = installationToken
                };

                result = await RegisterAsync(url, nameof(RegistrationAndroidAsync), body, cancellationToken).ConfigureAwait(false);
            }
            catch(Exception exception)
            {
                // The failure event mirrors the success event's arguments and adds the caught
                // exception before rethrowing.
                MetronomeManager.Publish(new StandaloneRegistrationAndroidCallFailed(CompleteUrl(url), clientTypeName,
                    guid, androidId, idForAdvertiser, installationToken, exception));
                throw;
            }

            MetronomeManager.Publish(new StandaloneRegistrationAndroidCall(CompleteUrl(url), clientTypeName, guid, androidId, idForAdvertiser, installationToken));

            return result;
        }

        /// <summary>
        /// User registration for Windows
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        ///  <param name="installationToken">Installation token</param>
        public async Task<RegistrationResponse> RegistrationWindowsAsync(string clientTypeName, string guid, string idForAdvertiser, string installationToken, CancellationToken cancellationToken)
        {
            // The Windows body carries only guid and idForAdvertiser as identifiers, with no
            // vendor or Android id.
            var url = "/mobile-user-registration-service/migration/registration/windows";
            RegistrationResponse result;

            try
            {
                var body = new WindowsRegistrationRequestBody
                {
                    clientTypeName = clientTypeName,
                    guid = guid,
                    idForAdvertiser = idForAdvertiser,
                    installationToken = installationToken
                };

                result = await RegisterAsync(url, nameof(RegistrationWindowsAsync), body, cancellationToken).ConfigureAwait(false);
            }
            catch(Exception exception)
            {
                MetronomeManager.Publish(new StandaloneRegistrationWindowsCallFailed(CompleteUrl(url), clientTypeName,
                    guid, idForAdvertiser, installationToken, exception));
                throw;
            }

            MetronomeManager.Publish(new StandaloneRegistrationWindowsCall(CompleteUrl(url), clientTypeName, guid, idForAdvertiser, installationToken));

            return result;
        }

        /// <summary>
        /// Delete credential for Apple
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="idForVendor">Identifier for Vendor</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        public async Task DeleteAppleCredentialAsync(string clientTypeName, string guid, string idForVendor, string idForAdvertiser, CancellationToken cancellationToken)
        {
            // The credential is identified only by query parameters interpolated from the
            // arguments, because the DELETE request carries no body.
            var url = $"/mobile-user-registration-service/secure/registration/apple?clientTypeName={clientTypeName}&guid={guid}&idForVendor={idForVendor}&idForAdvertiser={idForAdvertiser}";

            try
            {
                // The method name is a string literal rather than nameof, so a rename must update
                // it by hand; it appears in the exception message.
                await DeleteAsync(url, "DeleteAppleCredentialAsync", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                MetronomeManager.Publish(new StandaloneDeleteAppleCredentialCallFailed(CompleteUrl(url), clientTypeName,
                    guid, idForVendor, idForAdvertiser, exception));
                throw;
            }

            // There is no result to carry, so the success event just repeats the identifiers.
            MetronomeManager.Publish(new StandaloneDeleteAppleCredentialCall(CompleteUrl(url), clientTypeName, guid, idForVendor, idForAdvertiser));
        }

        /// <summary>
        /// Delete credential for Android
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="androidId">Android ID</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        public async Task DeleteAndroidCredentialAsync(string clientTypeName, string guid, string androidId, string idForAdvertiser, CancellationToken cancellationToken)
        {
            // Same flow as DeleteAppleCredentialAsync, with androidId in place of idForVendor in
            // both the query and the events.
            var url = $"/mobile-user-registration-service/secure/registration/android?clientTypeName={clientTypeName}&guid={guid}&androidId={androidId}&idForAdvertiser={idForAdvertiser}";

            try
            {
                await DeleteAsync(url, "DeleteAndroidCredentialAsync", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                MetronomeManager.Publish(new StandaloneDeleteAndroidCredentialCallFailed(CompleteUrl(url), clientTypeName,
                    guid, androidId, idForAdvertiser, exception));
                throw;
            }

            MetronomeManager.Publish(new StandaloneDeleteAndroidCredentialCall(CompleteUrl(url), clientTypeName, guid, androidId, idForAdvertiser));
        }

        /// <summary>
        /// Delete credential for Windows
        /// </summary>
        /// <param name="clientTypeName">Client type</param>
        ///  <param name="udid">UDID</param>
        ///  <param name="guid">GUID</param>
        ///  <param name="idForAdvertiser">Identifier for Advertiser</param>
        public async Task DeleteWindowsCredentialAsync(string clientTypeName, string udid, string guid, string idForAdvertiser, CancellationToken cancellationToken)
        {
            // Windows deletion also takes udid, which comes before guid in the query string and in
            // both event constructors.
            var url = $"/mobile-user-registration-service/secure/registration/windows?clientTypeName={clientTypeName}&udid={udid}&guid={guid}&idForAdvertiser={idForAdvertiser}";

            try
            {
                await DeleteAsync(url, "DeleteWindowsCredentialAsync", cancellationToken).ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                MetronomeManager.Publish(new StandaloneDeleteWindowsCredentialCallFailed(CompleteUrl(url), clientTypeName,
                    udid, guid, idForAdvertiser, exception));
                throw;
            }

            MetronomeManager.Publish(new StandaloneDeleteWindowsCredentialCall(CompleteUrl(url), clientTypeName, udid, guid, idForAdvertiser));
        }

        /// <summary>
        /// Called by ValidateResponse for each non-2xx response whose body deserialized; it returns
        /// the exception, and ValidateResponse throws it.
        /// </summary>
        protected override Exception CreateUserServiceApiException(string methodName, UserServiceErrorResponse errorResponse, HttpResponseWithStringContent response)
        {
            // Codes are matched as exact strings; a null or unlisted code, such as -186004, takes
            // the default branch.
            switch (errorResponse.code)
            {
                case "-1":
                    return new InternalErrorException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186001":
                    return new InvalidTokenException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186002":
                    return new UserStatusInactiveException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186003":
                    return new UserCredentialDoesNotExist(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186005":
                    return new CouldNotGenerateDeviceIdException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186006":
                    return new CredentialBelongsDifferentUserException(methodName, errorResponse.code,
                        errorResponse.message, errorResponse.incidentId, response);
                case "-186007":
                    return new UnknownCredentialDomain(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186008":
                    return new InvalidClientInputException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186009":
                    return new LoginTokenGeneratingException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186010":
                    return new LinkingDeletedCredentialException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                case "-186011":
                    return new CredentialAlreadyLinkedException(methodName, errorResponse.code, errorResponse.message,
                        errorResponse.incidentId, response);
                // The base version throws a UserServiceApiException itself instead of returning
                // one, which ends the call the same way for the caller.
                default:
                    return base.CreateUserServiceApiException(methodName, errorResponse, response);
            }
        }

        /// <summary>
        /// Serializes the body with DtoFormatter, POSTs it as JSON through the unauthorized
        /// service, then validates the status and parses the content into a RegistrationResponse.
        /// </summary>
        private async Task<RegistrationResponse> RegisterAsync(string url, string methodName, object requestBody, CancellationToken cancellationToken)
        {
            // The URL is completed here, so callers pass only the relative path.
            var request = new HttpRequest(HttpMethod.Post, CompleteUrl(url)).WithJsonContent(DtoFormatter.Serialize(requestBody));
            var response = await _unauthorizedHttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwait(false);
            // methodName is used only to label any exception raised during validation.
            return ValidateAndParseResponse<RegistrationResponse>(response, methodName);
        }

        /// <summary>
        /// Sends a body-less DELETE through the base class's HttpService and checks only the
        /// status; the content of a successful answer is ignored.
        /// </summary>
        private async Task DeleteAsync(string url, string methodName, CancellationToken cancellationToken)
        {
            var request = new HttpRequest(HttpMethod.Delete, CompleteUrl(url));
            var response = await HttpService.GetStringResponseAsync(request, cancellationToken).ConfigureAwait(false);
            ValidateResponse(response, methodName);
        }
    }
}
