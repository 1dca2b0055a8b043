/*
 * The stored session: both tokens plus an expiry in local time, with PathKey exposing StorageId
 * for ISession.
 */
namespace ElleZo.Session
{
    using System;
    using Browser.Ng;

    public class OneSession : ISession
    {
        public string AccessToken;
        public DateTime ExpirationTime;
        public string RefreshToken;
        public string StorageId;

        public string PathKey => StorageId;
    }
}
