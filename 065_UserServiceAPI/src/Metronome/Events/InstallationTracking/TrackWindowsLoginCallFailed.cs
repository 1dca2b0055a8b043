/*
 * Failure variant of TrackWindowsLoginCall: it passes the URL and request body to its base and
 * adds the Exception passed in.
 */
using System;
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackWindowsLoginCallFailed : TrackWindowsLoginCall
    {
        public Exception Exception { get; }

        public TrackWindowsLoginCallFailed(string url, TrackWindowsLoginRequestBody parameters, Exception exception)
            : base(url, parameters)
        {
            Exception = exception;
        }
    }
}
