namespace UserService.API.Registration.Google.Models
{
    /// <summary>
    /// Serialized as the JSON body for both register and connect; the field name is the wire key.
    /// </summary>
    internal class GoogleSignInRegistrationRequestBody
    {
#pragma warning disable 649
        public string idToken;
#pragma warning restore 649
    }
}
