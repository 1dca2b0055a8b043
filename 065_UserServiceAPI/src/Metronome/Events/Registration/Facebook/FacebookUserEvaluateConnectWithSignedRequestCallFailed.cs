/*
 * Failure variant of FacebookUserEvaluateConnectWithSignedRequestCall: it passes the URL,
 * application name and signed request to its base and adds the Exception passed in.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.Facebook
{
    public class FacebookUserEvaluateConnectWithSignedRequestCallFailed : FacebookUserEvaluateConnectWithSignedRequestCall
    {
        public Exception Exception { get; }

        public FacebookUserEvaluateConnectWithSignedRequestCallFailed(string url, string applicationName, string facebookSignedRequest, Exception exception)
            : base(url, applicationName, facebookSignedRequest)
        {
            Exception = exception;
        }
    }
}
