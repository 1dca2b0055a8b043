/*
 * Failure variant of the Windows credential deletion event. It forwards udid before guid to the
 * parent, matching that constructor, and keeps the caught exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteWindowsCredentialCallFailed : StandaloneDeleteWindowsCredentialCall
    {
        public Exception Exception { get; }

        public StandaloneDeleteWindowsCredentialCallFailed(string url, string clientTypeName, string udid, string guid, string idForAdvertiser, Exception exception)
            : base(url, clientTypeName, udid, guid, idForAdvertiser)
        {
            Exception = exception;
        }
    }
}
