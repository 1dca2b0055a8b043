/*
 * Failure variant of the Windows registration event. The five shared values go to the parent
 * constructor, and the caught exception is stored as an extra property.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationWindowsCallFailed : StandaloneRegistrationWindowsCall
    {
        public Exception Exception { get; }

        public StandaloneRegistrationWindowsCallFailed(string url, string clientTypeName, string guid, string idForAdvertiser, string installationToken, Exception exception)
            : base(url, clientTypeName, guid, idForAdvertiser, installationToken)
        {
            Exception = exception;
        }
    }
}
