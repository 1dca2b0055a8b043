/*
 * Pairs two identifier strings, one for the account and one for the profile.
 */
namespace Telrania.Purchases.GooglePlay.Models
{
    public class AccountIdentifiers
    {
        public string ObfuscatedAccountId { get; set; }

        public string ObfuscatedProfileId { get; set; }
    }
}
