/*
 * Failure variant of the Apple credential deletion event. The identifiers pass to the parent
 * constructor unchanged and in order, and the caught exception is stored alongside them.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteAppleCredentialCallFailed : StandaloneDeleteAppleCredentialCall
    {
        public Exception Exception { get; }

        public StandaloneDeleteAppleCredentialCallFailed(string url, string clientTypeName, string guid, string idForVendor, string idForAdvertiser, Exception exception)
            : base(url, clientTypeName, guid, idForVendor, idForAdvertiser)
        {
            Exception = exception;
        }
    }
}
