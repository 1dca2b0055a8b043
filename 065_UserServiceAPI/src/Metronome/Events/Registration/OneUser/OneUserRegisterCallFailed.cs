/*
 * Failure variant of the OneUser registration event. It adds the caught exception to the url and
 * access token kept by the parent.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.OneUser
{
    public class OneUserRegisterCallFailed : OneUserRegisterCall
    {
        public Exception Exception { get; }

        public OneUserRegisterCallFailed(string url, string accessToken, Exception exception)
            : base(url, accessToken)
        {
            Exception = exception;
        }
    }
}
