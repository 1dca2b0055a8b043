/*
 * Immutable event for an installation-token refresh call. It carries the url through
 * UserServiceApiCallBase and the installation token as a get-only property.
 */
namespace UserService.API.Metronome.Events.Registration.InstallationToken
{
    public class InstallationTokenUserRefreshInstallationTokenCall : UserServiceApiCallBase
    {
        public string InstallationToken { get; }

        public InstallationTokenUserRefreshInstallationTokenCall(string url, string installationToken)
            : base(url)
        {
            InstallationToken = installationToken;
        }
    }
}
