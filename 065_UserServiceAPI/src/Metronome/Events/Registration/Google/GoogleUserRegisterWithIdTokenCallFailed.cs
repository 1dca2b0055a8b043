/*
 * Failure event for Google ID-token registration. It forwards the shared values to the success
 * event's constructor and also holds the caught exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Google
{
    public class GoogleUserRegisterWithIdTokenCallFailed : GoogleUserRegisterWithIdTokenCall
    {
        public Exception Exception { get; }

        public GoogleUserRegisterWithIdTokenCallFailed(string url, string applicationName, string idToken, Exception exception)
            : base(url, applicationName, idToken)
        {
            Exception = exception;
        }
    }
}
