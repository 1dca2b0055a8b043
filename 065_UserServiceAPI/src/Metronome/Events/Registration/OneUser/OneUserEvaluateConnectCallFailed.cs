/*
 * Failure variant of the OneUser connect-evaluation event. The url and access token pass to the
 * parent constructor, and the caught exception is added.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserEvaluateConnectCallFailed : OneUserEvaluateConnectCall
    {
        public Exception Exception { get; }

        public OneUserEvaluateConnectCallFailed(string url, string accessToken, Exception exception)
            : base(url, accessToken)
        {
            Exception = exception;
        }
    }
}
