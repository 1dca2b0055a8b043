/*
 * Request body that RegistrationWindowsAsync fills and DtoFormatter serializes for the Windows
 * POST; the lowercase field names match that method's parameters.
 */
using System.Diagnostics.CodeAnalysis;

namespace UserService.API.Registration.Standalone.Models
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    [SuppressMessage("ReSharper", "UnassignedField.Global")]
    [SuppressMessage("ReSharper", "ClassNeverInstantiated.Local")]
    internal class WindowsRegistrationRequestBody
    {
        public string clientTypeName;

        public string guid;

        public string idForAdvertiser;

        public string installationToken;
    }
}
