/*
 * Event for a Windows login tracking call, holding the URL through the base class and the sent
 * request body as Parameters.
 */
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackWindowsLoginCall : UserServiceApiCallBase
    {
        public TrackWindowsLoginRequestBody Parameters { get; }

        public TrackWindowsLoginCall(string url, TrackWindowsLoginRequestBody parameters)
            : base(url)
        {
            Parameters = parameters;
        }
    }
}
