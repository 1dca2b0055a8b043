/*
 * Failure variant of ExternalUserConnectCall: it passes the URL and external ID to its base and
 * adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.External
{
    public class ExternalUserConnectCallFailed : ExternalUserConnectCall
    {
        public Exception Exception { get; }

        public ExternalUserConnectCallFailed(string url, string externalId, Exception exception)
            : base(url, externalId)
        {
            Exception = exception;
        }
    }
}
