/*
 * Failure variant of TrackWebLoginCall: it passes the URL and request body to its base and adds
 * the Exception passed in.
 */
using System;
using UserService.API.InstallationTrackingService.Models;

namespace UserService.API.Metronome.Events.InstallationTracking
{
    public class TrackWebLoginCallFailed : TrackWebLoginCall
    {
        public Exception Exception { get; }

        public TrackWebLoginCallFailed(string url, TrackWebLoginRequestBody parameters, Exception exception)
            : base(url, parameters)
        {
            Exception = exception;
        }
    }
}
