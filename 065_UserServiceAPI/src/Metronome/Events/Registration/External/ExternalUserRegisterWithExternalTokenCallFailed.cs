/*
 * Failure variant of ExternalUserRegisterWithExternalTokenCall: it passes the URL and external
 * token to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.External
{
    public class ExternalUserRegisterWithExternalTokenCallFailed : ExternalUserRegisterWithExternalTokenCall
    {
        public Exception Exception { get; }

        public ExternalUserRegisterWithExternalTokenCallFailed(string url, string externalToken, Exception exception)
            : base(url, externalToken)
        {
            Exception = exception;
        }
    }
}
