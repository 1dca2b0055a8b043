/*
 * Deserialized body of a 200 refresh response. ToOneSession copies both tokens and converts the
 * string expires_in through ToExpirationTime; ocid is not copied into the session.
 */
namespace ElleZo.Session
{
    internal class RefreshResponse
    {
        public string access_token;
        public string expires_in;
        public string ocid;
        public string refresh_token;

        public OneSession ToOneSession(string storageId)
        {
            return new OneSession
            {
                StorageId = storageId,
                AccessToken = access_token,
                ExpirationTime = expires_in.ToExpirationTime(),
                RefreshToken = refresh_token
            };
        }
    }
}
