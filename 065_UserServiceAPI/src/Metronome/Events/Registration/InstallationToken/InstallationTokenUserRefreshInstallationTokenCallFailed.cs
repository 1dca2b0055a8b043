/*
 * Failure variant of the installation-token refresh event. The parent constructor takes url and
 * token, and this subclass adds the caught exception.
 */
using System;

namespace UserService.API.Metronome.Events.Registration.InstallationToken
{
    public class InstallationTokenUserRefreshInstallationTokenCallFailed : InstallationTokenUserRefreshInstallationTokenCall
    {
        public Exception Exception { get; }

        public InstallationTokenUserRefreshInstallationTokenCallFailed(string url, string installationToken, Exception exception)
            : base(url, installationToken)
        {
            Exception = exception;
        }
    }
}
