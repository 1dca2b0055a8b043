/*
 * Refreshes the last session, either for a given authenticator or with none; both calls are
 * cancellable.
 */
using System.Threading;
using System.Threading.Tasks;

namespace UserService.Login.RefreshLastSession
{
    public interface IRefreshLastSessionStrategy
    {
        Task RefreshAsync(IAuthenticator authenticator, CancellationToken cancellationToken);
        Task RefreshAsync(CancellationToken cancellationToken);
    }
}
