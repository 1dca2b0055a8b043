using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets.Sockets
{
    /// <summary>
    /// Socket error codes, with the values of the platform's socket errors.
    /// </summary>
    public enum SocketError
    {
        SocketError = -1,
        Success = 0,
        TimedOut = 10060,
        ConnectionRefused = 10061,
        ConnectionAborted = 10053,
        ConnectionReset = 10054,
        HostNotFound = 11001
    }

    /// <summary>
    /// The protocols the client offers when it negotiates a secure connection.
    /// </summary>
    public enum SocketProtection
    {
        SSL3Enabled,
        TLS11Enabled,
        TLS12Enabled
    }

    public interface IWebSocketSecuritySettings
    {
        IReadOnlyList<SocketProtection> NegotiationProtocols { get; }
    }

    /// <summary>
    /// An open connection to a host; its stream raises CustomSocketException when the connection
    /// fails or drops.
    /// </summary>
    public interface ISocket : IDisposable
    {
        Stream Stream { get; }
    }

    public interface ISocketFactory
    {
        Task<ISocket> ConnectAsync(Uri uri, IReadOnlyList<SocketProtection> protections, CancellationToken cancellationToken);
    }

    public interface ICustomHttpClient
    {
        Task<HttpResponse> GetResponseAsync(HttpGetRequest request, IReadOnlyList<SocketProtection> protections, CancellationToken cancellationToken);
    }

    public interface IHttpProxyProvider
    {
        /// <summary>
        /// The proxy to reach the destination through, or null to connect directly.
        /// </summary>
        Uri GetProxy(Uri destination);
    }

    public class CustomSocketException : Exception
    {
        public CustomSocketException(string message, SocketError? error = null, Exception innerException = null)
            : base(message, innerException)
        {
            Error = error;
        }

        public SocketError? Error { get; }
    }

    public class CustomHttpClientException : Exception
    {
        public CustomHttpClientException(string message, Exception innerException = null) : base(message, innerException)
        {
        }
    }
}
