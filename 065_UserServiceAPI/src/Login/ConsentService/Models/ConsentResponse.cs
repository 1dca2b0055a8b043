/*
 * Result of GetConsentInfoAsync, holding the array of consent entries the server returned.
 */
namespace UserService.API.Login.ConsentService.Models
{
    public class ConsentResponse
    {
#pragma warning disable IDE1006, CC0091 // this type should mimic server's one without constraints
        public ConsentDto[] consents;
#pragma warning restore IDE1006, CC0091
    }
}
