/*
 * Failure variant of the Android credential deletion event. The parent constructor records url and
 * the four identifiers in the same order, and this subclass adds the exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneDeleteAndroidCredentialCallFailed : StandaloneDeleteAndroidCredentialCall
    {
        public Exception Exception { get; }

        public StandaloneDeleteAndroidCredentialCallFailed(string url, string clientTypeName, string guid, string androidId, string idForAdvertiser, Exception exception)
            : base(url, clientTypeName, guid, androidId, idForAdvertiser)
        {
            Exception = exception;
        }
    }
}
