/*
 * Failure variant of the installation-token registration event. It adds the caught exception to
 * the url recorded by the parent.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.InstallationToken
{
    public class InstallationTokenUserRegisterCallFailed : InstallationTokenUserRegisterCall
    {
        public Exception Exception { get; }

        public InstallationTokenUserRegisterCallFailed(string url, Exception exception)
            : base(url)
        {
            Exception = exception;
        }
    }
}
