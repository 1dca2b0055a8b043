/*
 * Failure variant of TrackIosLoginCall: it passes the URL and request body to its base and adds
 * the Exception passed in.
 */
using System;
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackIosLoginCallFailed : TrackIosLoginCall
    {
        public Exception Exception { get; }

        public TrackIosLoginCallFailed(string url, TrackIOSLoginRequestBody parameters, Exception exception)
            : base(url, parameters)
        {
            Exception = exception;
        }
    }
}
