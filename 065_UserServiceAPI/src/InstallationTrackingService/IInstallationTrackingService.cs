/*
 * Declares one login-tracking call per client platform. Each takes its own request body type and a
 * cancellation token and returns a Task with no result.
 */
using System.Threading;
using System.Threading.Tasks;
using Telrania.Http;
using Telrania.Serialization;
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.InstallationTrackingService
{
    public interface IInstallationTrackingService
    {
        Task TrackIosLoginAsync(TrackIOSLoginRequestBody parameters, CancellationToken cancellationToken);
        Task TrackAndroidLoginAsync(TrackAndroidLoginRequestBody parameters, CancellationToken cancellationToken);
        Task TrackWindowsLoginAsync(TrackWindowsLoginRequestBody parameters, CancellationToken cancellationToken);
        /// <summary>
        /// Unlike the other three body types, the web body type does not derive from
        /// TrackLoginRequestBody.
        /// </summary>
        Task TrackWebLoginAsync(TrackWebLoginRequestBody parameters, CancellationToken cancellationToken);
    }

}
