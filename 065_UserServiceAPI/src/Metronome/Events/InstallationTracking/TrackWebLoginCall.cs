/*
 * Event for a web login tracking call, holding the URL through the base class and the sent request
 * body as Parameters.
 */
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackWebLoginCall : UserServiceApiCallBase
    {
        public TrackWebLoginRequestBody Parameters { get; }

        public TrackWebLoginCall(string url, TrackWebLoginRequestBody parameters)
            : base(url)
        {
            Parameters = parameters;
        }
    }
}
