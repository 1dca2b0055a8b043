/*
 * Failure variant of the OneUser connect event. The parent constructor keeps url and access token,
 * and this subclass adds the exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserConnectCallFailed : OneUserConnectCall
    {
        public Exception Exception { get; }

        public OneUserConnectCallFailed(string url, string accessToken, Exception exception)
            : base(url, accessToken)
        {
            Exception = exception;
        }
    }
}
