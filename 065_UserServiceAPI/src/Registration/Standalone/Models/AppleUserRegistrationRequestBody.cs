/*
 * Request body that RegistrationAppleAsync fills and DtoFormatter serializes for the Apple
 * registration POST; the lowercase field names match that method's parameters.
 */
using System.Diagnostics.CodeAnalysis;

namespace UserService.API.Registration.Standalone.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    internal class AppleUserRegistrationRequestBody
    {
        public string clientTypeName;

        public string guid;

        public string idForVendor;

        public string idForAdvertiser;

        public string installationToken;
    }
}
