/*
 * Failure variant of FacebookUserRegisterWithAccessTokenCall: it passes the URL, application name
 * and access token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserRegisterWithAccessTokenCallFailed : FacebookUserRegisterWithAccessTokenCall
    {
        public Exception Exception { get; }

        public FacebookUserRegisterWithAccessTokenCallFailed(string url, string applicationName, string facebookAccessToken, Exception exception)
            : base(url, applicationName, facebookAccessToken)
        {
            Exception = exception;
        }
    }
}
