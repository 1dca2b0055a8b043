/*
 * Checks consent data that comes from the consent service. ValidateConsentDtoModel rejects a DTO
 * unless it has a consent name, a status of "required" in any case, a positive version, a
 * non-negative priority, and at least one parameter whose type name is a key of
 * ValidParameterTypes. ValidateFulFilledParams then requires each declared parameter to have a
 * filled value whose runtime type exactly equals the mapped CLR type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UserService.API.Login.ConsentService.Models;
using UserService.Exceptions;

namespace UserService.Login.Consents
{
    public class UserConsentModelValidator : IUserConsentModelValidator
    {
        /// <summary>
        /// Maps the type names used in parameter metadata to the CLR types a filled value must
        /// have. The default comparer is case-sensitive, so "Int" or "bool" are rejected.
        /// </summary>
        private static readonly IDictionary<string, Type> ValidParameterTypes = new Dictionary<string, Type>
        {
            {"int", typeof(int)},
            {"string", typeof(string)},
            {"boolean", typeof(bool)},
            {"double", typeof(double)},
        };

        public void ValidateConsentDtoModel(ConsentDto consentDto)
        {
            if (string.IsNullOrEmpty(consentDto.consent) ||
                string.IsNullOrEmpty(consentDto.status) ||
                consentDto.status.ToLowerInvariant() != "required" ||
                consentDto.versionId <= 0 ||
                consentDto.priority < 0 ||
                consentDto.parameters == null ||
                consentDto.parameters.Length == 0 ||
                consentDto.parameters.Any(p => !ValidParameterTypes.Keys.Contains(p.type)))
            {
                throw new InvalidConsentDataException($"ConsentDto data from service is invalid. ConsentDto: {consentDto}");
            }
        }

        public void ValidateFulFilledParams(ConsentParameterMetadata[] initialParamsMetadata, IDictionary<string, object> fulfilledRequestParams)
        {
            foreach (var initialParam in initialParamsMetadata)
            {
                if (!fulfilledRequestParams.ContainsKey(initialParam.name))
                {
                    throw new IncorrectConsentParameterKeyException($"Key '{initialParam.name}' does not exist in fulfilled request parameters.");
                }

                // This lookup finds its key when ValidateConsentDtoModel has already passed for
                // the same DTO, because that check restricted every parameter type to these keys.
                var paramClrType = ValidParameterTypes[initialParam.type];
                var fulfilledParamValue = fulfilledRequestParams[initialParam.name];
                // The type must match exactly. A long 5 for an "int" parameter fails, as does an
                // int 1 for a "double" parameter, and a null value always fails.
                if (fulfilledParamValue == null || fulfilledParamValue.GetType() != paramClrType)
                {
                    throw new IncorrectConsentParameterMatchingException($"Parameter '{initialParam.name}'('{fulfilledParamValue}') does not match the expected type '{paramClrType.Name}'.");
                }
            }
        }
    }
}
