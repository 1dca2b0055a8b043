/*
 * Failure variant of the Apple registration event. It passes the six shared values to the parent
 * constructor in the same order and adds the caught exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationAppleCallFailed : StandaloneRegistrationAppleCall
    {
        public Exception Exception { get; }

        public StandaloneRegistrationAppleCallFailed(string url, string clientTypeName, string guid, string idForVendor, string idForAdvertiser, string installationToken, Exception exception)
            : base(url, clientTypeName, guid, idForVendor, idForAdvertiser, installationToken)
        {
            Exception = exception;
        }
    }
}
