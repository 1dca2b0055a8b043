/*
 * Pairs the user id decoded from the auth token with the full token string.
 */
namespace Telrania.Purchases.AppleDtc
{
    internal class AuthenticationInfo
    {
        public string UserId { get; set; }
        public string AuthToken { get; set; }
    }
}
