/*
 * Holds one consent record as two public, mutable string fields.
 */
namespace UserService.API.Login.ConsentService.Models
{
    public class Consent
    {
        public string consent;
        public string status;
    }
}
