/*
 * Failure variant of AppleUserEvaluateConnectWithIdTokenCall: it passes the URL, application name
 * and ID token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Apple
{
    public class AppleUserEvaluateConnectWithIdTokenCallFailed : AppleUserEvaluateConnectWithIdTokenCall
    {
        public Exception Exception { get; }

        public AppleUserEvaluateConnectWithIdTokenCallFailed(string url, string applicationName, string idToken, Exception exception)
            : base(url, applicationName, idToken)
        {
            Exception = exception;
        }
    }
}
