/*
 * Reads, saves and deletes an installation token; every call returns a task, so a decorator can
 * move it onto another scheduler.
 */
using System.Threading.Tasks;

namespace UserService.Authentication
{
    public interface IInstallationTokenProvider
    {
        Task<string> GetInstallationToken();
        Task StoreInstallationToken(string installationToken);
        Task RemoveInstallationToken();
    }
}
