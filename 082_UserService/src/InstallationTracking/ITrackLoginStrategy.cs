using System.Threading;
using System.Threading.Tasks;

namespace UserService.InstallationTracking
{
    /// <summary>
    /// Records a login for installation tracking.
    /// </summary>
    public interface ITrackLoginStrategy
    {
        Task TrackLoginAsync(CancellationToken cancellationToken);
    }
}
