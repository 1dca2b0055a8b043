/*
 * Event for an Android login tracking call, holding the URL through the base class and the sent
 * request body as Parameters.
 */
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackAndroidLoginCall : UserServiceApiCallBase
    {
        public TrackAndroidLoginRequestBody Parameters { get; }

        public TrackAndroidLoginCall(string url, TrackAndroidLoginRequestBody parameters)
            : base(url)
        {
            Parameters = parameters;
        }
    }
}
