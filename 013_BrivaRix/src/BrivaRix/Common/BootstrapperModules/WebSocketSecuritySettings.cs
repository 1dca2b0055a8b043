/*
 * Supplies a fixed list of socket protection options, TLS 1.2 enabled and then TLS 1.1 enabled.
 * The list is built once in the constructor and exposed read-only through NegotiationProtocols.
 */
using System.Collections.Generic;
using WebSockets;
using WebSockets.Sockets;

namespace BrivaRix.Common.BootstrapperModules
{
    public sealed class WebSocketSecuritySettings : IWebSocketSecuritySettings
    {
        private readonly IReadOnlyList<SocketProtection> _negotiationProtocols;

        public IReadOnlyList<SocketProtection> NegotiationProtocols => _negotiationProtocols;

        public WebSocketSecuritySettings()
        {
            _negotiationProtocols = new List<SocketProtection>
            {
                SocketProtection.TLS12Enabled,
                SocketProtection.TLS11Enabled
            };
        }
    }
}
