/*
 * Event for an iOS login tracking call, holding the URL through the base class and the sent
 * request body as Parameters.
 */
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackIosLoginCall : UserServiceApiCallBase
    {
        public TrackIOSLoginRequestBody Parameters { get; }

        public TrackIosLoginCall(string url, TrackIOSLoginRequestBody parameters)
            : base(url)
        {
            Parameters = parameters;
        }
    }
}
