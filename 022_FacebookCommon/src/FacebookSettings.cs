using System;

namespace Facebook.Common
{
    /// <summary>
    /// The app's Facebook settings: its id and namespace, the Graph API's version, a call's time
    /// limit, how many friends are read, the client token and whether a session is checked.
    /// </summary>
    public class FacebookSettings
    {
        public FacebookSettings(string appId, string appNamespace, string apiVersion, TimeSpan timeout, int friendsLimit,
            string clientToken, bool enforceSessionChecking)
        {
            AppId = appId;
            AppNamespace = appNamespace;
            ApiVersion = apiVersion;
            Timeout = timeout;
            FriendsLimit = friendsLimit;
            ClientToken = clientToken;
            EnforceSessionChecking = enforceSessionChecking;
        }

        public string AppId { get; }
        public string AppNamespace { get; }
        public string ApiVersion { get; }
        public TimeSpan Timeout { get; }
        public int FriendsLimit { get; }
        public string ClientToken { get; }
        public bool EnforceSessionChecking { get; }
    }
}
