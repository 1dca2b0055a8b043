using System;
using System.IO;
using Nucleus.WebSockets.ClientWebSocketCustom;

namespace Nucleus.WebSockets
{
    public static class WebSocketProtocol
    {
        /// <summary>
        /// Starts web socket framing on a stream whose opening handshake is done. The accepted
        /// extensions are the caller's to apply: the socket only reports and sets RSV1.
        /// </summary>
        public static ExtWebSocket CreateFromStream(Stream stream, bool isServer, string subProtocol, string enabledExtensions, TimeSpan keepAliveInterval)
        {
            return new ExtWebSocket(stream, isServer, subProtocol, keepAliveInterval);
        }
    }
}
