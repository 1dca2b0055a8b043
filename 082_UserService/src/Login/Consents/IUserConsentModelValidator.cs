/*
 * Validates a consent DTO, and checks fulfilled request values against the parameter metadata they
 * came from.
 */
using System.Collections.Generic;
using UserService.API.Login.ConsentService.Models;

namespace UserService.Login.Consents
{
    public interface IUserConsentModelValidator
    {
        void ValidateConsentDtoModel(ConsentDto consentDto);
        void ValidateFulFilledParams(ConsentParameterMetadata[] initialParamsMetadata, IDictionary<string, object> fulfilledRequestParams);
    }
}
