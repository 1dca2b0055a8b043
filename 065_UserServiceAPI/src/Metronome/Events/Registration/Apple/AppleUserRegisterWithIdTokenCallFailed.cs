/*
 * Failure variant of AppleUserRegisterWithIdTokenCall: it passes the URL, application name and ID
 * token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Apple
{
    public class AppleUserRegisterWithIdTokenCallFailed : AppleUserRegisterWithIdTokenCall
    {
        public Exception Exception { get; }

        public AppleUserRegisterWithIdTokenCallFailed(string url, string applicationName, string idToken, Exception exception)
            : base(url, applicationName, idToken)
        {
            Exception = exception;
        }
    }
}
