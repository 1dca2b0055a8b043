/*
 * Request body holding the installation token that RefreshInstallationTokenAsync posts to the
 * refresh endpoint.
 */
namespace UserService.API.Registration.InstallationToken.Models
{
    internal class RefreshInstallationTokenRequestBody
    {
#pragma warning disable 649
        public string installationToken;
#pragma warning restore 649
    }
}
