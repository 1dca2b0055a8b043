/*
 * Query parameter names used by UriResolver. GrantTypeValue is the value sent for grant_type,
 * while RefreshToken names the parameter that carries the token itself; both are the text
 * refresh_token.
 */
namespace ElleZo.Urls
{
    internal class ElleZoQueryConstants
    {
        public const string ClientId = "client_id";
        public const string Platform = "platform";
        public const string RandomSeed = "rnd";
        public const string Language = "lang";
        public const string SessionId = "session_id";
        public const string PageId = "page";
        public const string Payload = "payload";
        public const string RefreshToken = "refresh_token";
        public const string GrantType = "grant_type";
        public const string GrantTypeValue = "refresh_token";
    }
}
