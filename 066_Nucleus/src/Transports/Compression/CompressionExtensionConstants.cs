/*
 * Names of the WebSocket permessage-deflate extension and of its parameters that turn off context
 * takeover for the client and for the server.
 */
namespace Nucleus.Transports.Compression
{
    public static class CompressionExtensionConstants
    {
        public const string PerMessageDeflate = "permessage-deflate";
        public const string ClientNoContextTakeover = "client_no_context_takeover";
    	public const string ServerNoContextTakeover = "server_no_context_takeover";
    }
}
