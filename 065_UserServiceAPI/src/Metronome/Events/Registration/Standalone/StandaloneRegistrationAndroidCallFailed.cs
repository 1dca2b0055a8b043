/*
 * Failure variant of the Android registration event. All six values are forwarded unchanged to the
 * parent constructor, and the caught exception is held as an extra property.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Standalone
{
    public class StandaloneRegistrationAndroidCallFailed : StandaloneRegistrationAndroidCall
    {
        public Exception Exception { get; }

        public StandaloneRegistrationAndroidCallFailed(string url, string clientTypeName, string guid, string androidId, string idForAdvertiser, string installationToken, Exception exception)
            : base(url, clientTypeName, guid, androidId, idForAdvertiser, installationToken)
        {
            Exception = exception;
        }
    }
}
