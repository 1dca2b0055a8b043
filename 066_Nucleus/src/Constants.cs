/*
 * Internal constants for URI schemes, transport type values, query parameter names, a session
 * header name and default ports, used when building connection and auth URIs.
 */
namespace Nucleus
{
    internal static class Constants
    {
        public const string WsUriScheme = "ws";
        public const string WssUriScheme = "wss";

        public const string HttpUriScheme = "http";
        public const string HttpsUriScheme = "https";

        public const string SchemeDelimiter = "://";

        public const string SocketSessionHeader = "mgp-socket-session";
        
        public const string WebSocketTransportTypeValue = "websocket";
        public const string HttpLongPollingTransportTypeValue = "long-polling";
        
        public const string TransportTypeQueryParam = "transport_type";
        public const string TransportSubProtocolQueryParam = "transport_sub_protocol";
        /// <summary>
        /// ProlongSession uses this name as the query key that carries the session id.
        /// </summary>
        public const string SocketSessionQueryParam = "socket_session";
        public const string RequestIdQueryParam = "rid";                
       
        /// <summary>
        /// Well-known default ports for plain and TLS HTTP.
        /// </summary>
        public const int HttpPort = 80;
        public const int HttpsPort = 443;
    }   
}
