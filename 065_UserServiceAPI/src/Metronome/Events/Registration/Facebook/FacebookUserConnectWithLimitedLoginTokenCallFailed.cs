/*
 * Failure variant of FacebookUserConnectWithLimitedLoginTokenCall: it passes the URL, application
 * name and limited login token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserConnectWithLimitedLoginTokenCallFailed : FacebookUserConnectWithLimitedLoginTokenCall
    {
        public Exception Exception { get; }

        public FacebookUserConnectWithLimitedLoginTokenCallFailed(string url, string applicationName, string limitedLoginToken, Exception exception)
            : base(url, applicationName, limitedLoginToken)
        {
            Exception = exception;
        }
    }
}
