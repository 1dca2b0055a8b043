/*
 * Callback contract for reconnect attempts, reconnect failures and errors, with enums that
 * classify why each one happened.
 */
using System;

using Nucleus.Transports;

namespace Nucleus
{
    public interface IConnectionObserver
    {
        void Reconnect(ReconnectReason reason, string message = null, Exception e = null);
        void ReconnectFailed(ReconnectReason reason, ReconnectErrorReason errorReason, string message = null, Exception e = null);
        void ErrorOccurred(ErrorReason reason, string message = null, Exception e = null);
    }
    
    public enum ReconnectReason
    {
        HeartbeatLost,
        TransportStopped,
        NetworkLost,
        PauseResume,
        Migration
    }
    
    /// <summary>
    /// Further classifies a ReconnectFailed call, alongside the ReconnectReason that caused the
    /// attempt.
    /// </summary>
    public enum ReconnectErrorReason
    {
        Unknown,
        SessionError,
        NoNetworkConnection,
        NotResumed,
        Canceled,
        Disposed
    }

    public enum ErrorReason
    {
        SenderTerminated,
        ProtocolErrorOccurred,
        TransportNotAvailable
    }    
}
