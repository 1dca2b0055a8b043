/*
 * Implements IConnectionObserver with empty bodies, so each reconnect, reconnect-failure and error
 * notification is ignored, along with its message and exception.
 */
using System;

namespace Nucleus
{
    public class NullConnectionObserver : IConnectionObserver
    {
        public void Reconnect(ReconnectReason reason, string message = null, Exception e = null)
        {
            
        }

        public void ReconnectFailed(ReconnectReason reason, ReconnectErrorReason errorReason, string message = null, Exception e = null)
        {
            
        }

        public void ErrorOccurred(ErrorReason reason, string message = null, Exception e = null)
        {
            
        }
    }
}
