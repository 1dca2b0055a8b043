using System;
using Nucleus;
using Nucleus.WebSockets;

namespace Messaging {
    ///<summary>Client settings (also see WebSocketStompClientSettings and WebSocketClientSettings)</summary>
    public class MessagingClientSettings : NucleusClientSettings {
        ///<summary>How long client should wait before reconnect attempt is made</summary>
        public readonly TimeSpan ReconnectRetryDelay;
    }
}
