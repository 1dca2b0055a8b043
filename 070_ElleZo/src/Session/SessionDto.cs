/*
 * Session data parsed from the widget's message entry: ToId gives callers the access token, and
 * ToSession builds the session that gets stored.
 */
namespace ElleZo.Session
{
    using System;

    internal class SessionDto
    {
        public string access_token;
        public string refresh_token;
        public long expires_in;

        public ElleZoId ToId()
        {
            return new ElleZoId
                   {
                       Token = access_token
                   };
        }

        public OneSession ToSession(string storageId)
        {
            return new OneSession
                   {
                       AccessToken = access_token,
                       ExpirationTime = DateTime.Now + TimeSpan.FromSeconds(expires_in),
                       RefreshToken = refresh_token,
                       StorageId = storageId
                   };
        }
    }
}
