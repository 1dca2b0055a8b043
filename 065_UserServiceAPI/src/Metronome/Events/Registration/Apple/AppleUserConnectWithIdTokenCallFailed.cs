/*
 * Failure variant of AppleUserConnectWithIdTokenCall: it passes the URL, application name and ID
 * token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Apple
{
    public class AppleUserConnectWithIdTokenCallFailed : AppleUserConnectWithIdTokenCall
    {
        public Exception Exception { get; }

        public AppleUserConnectWithIdTokenCallFailed(string url, string applicationName, string idToken, Exception exception)
            : base(url, applicationName, idToken)
        {
            Exception = exception;
        }
    }
}
