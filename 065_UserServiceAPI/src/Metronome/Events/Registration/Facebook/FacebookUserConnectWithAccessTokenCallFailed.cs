/*
 * Failure variant of the Facebook access-token connect event. It reuses the parent constructor for
 * url, application name and token, then adds the caught exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserConnectWithAccessTokenCallFailed : FacebookUserConnectWithAccessTokenCall
    {
        public Exception Exception { get; }

        public FacebookUserConnectWithAccessTokenCallFailed(string url, string applicationName, string facebookAccessToken, Exception exception)
            : base(url, applicationName, facebookAccessToken)
        {
            Exception = exception;
        }
    }
}
