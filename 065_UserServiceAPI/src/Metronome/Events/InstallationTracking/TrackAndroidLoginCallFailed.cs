/*
 * Failure variant of TrackAndroidLoginCall: it passes the URL and request body to its base and
 * adds the Exception passed in.
 */
using System;
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackAndroidLoginCallFailed : TrackAndroidLoginCall
    {
        public Exception Exception { get; }

        public TrackAndroidLoginCallFailed(string url, TrackAndroidLoginRequestBody parameters, Exception exception)
            : base(url, parameters)
        {
            Exception = exception;
        }
    }
}
