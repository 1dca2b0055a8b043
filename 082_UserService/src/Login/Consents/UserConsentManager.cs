/*
 * Drives the consent step of login. ProcessRequiredUserConsentsAsync fetches the user's consents
 * and keeps the non-null ones whose status is "required", handling them from highest to lowest
 * priority. Each one is validated, filled with user data through the user info provider, checked
 * against its parameter metadata and saved through the consent API. When the service declines a
 * consent, the exception is given consent data. That data comes from the DTO being saved, or, in
 * PopulateDeclinedConsentWithExtraDataAsync, from the highest-priority declined consent in a fresh
 * fetch.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Melretix.Threading.Tasks;
using UserService.API.Exceptions;
using UserService.API.Login.ConsentService;
using UserService.API.Login.ConsentService.Models;
using UserService.API.Login.Models;
using UserService.Login.Consents.Models;
using Consent = UserService.Login.Consents.Models.Consent;

namespace UserService.Login.Consents
{
    public class UserConsentManager : IUserConsentManager
    {
        private readonly IConsentServiceApi _consentServiceApi;
        private readonly IUserInfoProvider _userInfoProvider;
        private readonly IUserConsentModelValidator _userConsentModelValidator;

        public UserConsentManager(
            IConsentServiceApi  consentServiceApi, 
            IUserInfoProvider userInfoProvider, 
            IUserConsentModelValidator userConsentModelValidator)
        {
            _consentServiceApi = consentServiceApi;
            _userInfoProvider = userInfoProvider;
            _userConsentModelValidator = userConsentModelValidator;
        }

        public async Task ProcessRequiredUserConsentsAsync(string loginToken, string refreshToken, ClientInformationRequestParameters clientInformation, bool isFirstRegistration, CancellationToken cancellationToken)
        {
            var getConsentResult =
                await _consentServiceApi.GetConsentInfoAsync(loginToken, refreshToken, clientInformation, cancellationToken).ConfigureAwaitSafe(false);

            // The status comparison ignores case, so "Required" also matches. OrderByDescending is
            // stable, so consents of equal priority keep the order the service returned.
            var consentsToHandle = getConsentResult.consents.Where(c => c != null).Where(c => c.status.ToLowerInvariant() == "required")
                .OrderByDescending(c => c.priority);
            
            // Consents are handled one at a time in priority order. An exception from validation,
            // filling or saving ends the loop, so lower-priority consents are not saved.
            foreach (var dto in consentsToHandle)
            {
                _userConsentModelValidator.ValidateConsentDtoModel(dto);
                await HandleUserConsentAsync(loginToken, refreshToken, dto, isFirstRegistration, clientInformation, cancellationToken).ConfigureAwaitSafe(false);
            }
        }

        public async Task PopulateDeclinedConsentWithExtraDataAsync(string loginToken, string refreshToken, ClientInformationRequestParameters clientInformation,
            ConsentDeclinedException ex, CancellationToken cancellationToken)
        {
            var getConsentResult = await _consentServiceApi.GetConsentInfoAsync(loginToken, refreshToken, clientInformation, cancellationToken)
                .ConfigureAwaitSafe(false);

            // Picks the declined consent with the highest priority; when there is none,
            // FirstOrDefault yields null.
            var consentDto = getConsentResult.consents.Where(c => c != null && c.status.ToLowerInvariant() == "declined")
                .OrderByDescending(c => c.priority).FirstOrDefault();

            // The "not-defined" placeholder DTO means the exception still receives consent data
            // when no declined consent was returned.
            ex.WithConsentData(consentDto ?? new ConsentDto {consent = "not-defined"});
        }

        public async Task HandleUserConsentAsync(string loginToken, string refreshToken, ConsentDto consentDto, bool isFirstRegistration, ClientInformationRequestParameters clientInformation,
            CancellationToken cancellationToken)
        {
            var fillExtraData = await _userInfoProvider.GetFilledConsentDataAsync(isFirstRegistration, new Consent(consentDto), cancellationToken)
                .ConfigureAwaitSafe(false);

            // Every parameter the DTO declares must appear in the filled data with the exact
            // expected type, otherwise the validator throws before anything is sent to the
            // service.
            _userConsentModelValidator.ValidateFulFilledParams(consentDto.parameters, fillExtraData);

            try
            {
                await _consentServiceApi.SaveUserConsentAnswerAsync(loginToken, refreshToken,
                    consentDto.consent, consentDto.versionId, clientInformation, fillExtraData, cancellationToken).ConfigureAwaitSafe(false);
            }
            catch (ConsentDeclinedException ex)
            {
                // The value returned by WithConsentData is what gets thrown, so callers see which
                // consent was declined.
                throw ex.WithConsentData(consentDto);
            }
        }
    }
}
