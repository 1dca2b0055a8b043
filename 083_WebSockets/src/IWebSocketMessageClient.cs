/*
 * Declares the contracts of a web socket client: a message-level client that exposes the
 * frame-level socket under it, the frame-level socket that sends and receives single frames, the
 * settings the client reads, and seams for platform traits, random key bytes and SHA-1 hashing.
 * The traits, random and hash seams get implementations here that use the .NET libraries; code
 * that needs other behaviour supplies its own implementation of the interface.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets
{
    /// <summary>
    /// A message-level web socket client: whole text and binary messages, pings, and events for
    /// the connection's life.
    /// </summary>
    public interface IWebSocketMessageClient : IDisposable
    {
        event Action<WebSocketClientConnectedEventArgs> Connected;
        event Action<WebSocketMessageReceivedEventArgs> MessageReceived;
        event Action<WebSocketMessageReceivedEventArgs> PingReceived;
        event Action<WebSocketMessageReceivedEventArgs> PongReceived;
        event Action<WebSocketConnectionClosedEventArgs> ConnectionClosed;
        event Action<WebSocketUnhandledExceptionEventArgs> UnhandledException;
        event Action PongTimedOut;

        TimeSpan? Latency { get; }
        bool IsConnected { get; }
        Uri RemoteUri { get; }
        IClientWebSocket UnderlyingSocket { get; }

        /// <summary>
        /// additionalHeaders defaults to null, so connecting without extra headers needs no empty
        /// dictionary.
        /// </summary>
        Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders = null, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Ping and pong payloads default to an empty segment: default(ArraySegment&lt;byte&gt;)
        /// has a null array and a count of zero.
        /// </summary>
        Task PingAsync(ArraySegment<byte> payload = default(ArraySegment<byte>), CancellationToken cancellationToken = default(CancellationToken));
        Task PongAsync(ArraySegment<byte> payload = default(ArraySegment<byte>), CancellationToken cancellationToken = default(CancellationToken));
        Task SendBinaryMessageAsync(ArraySegment<byte> payload, int[] chunkSizes = null, CancellationToken cancellationToken = default(CancellationToken));
        Task SendBinaryMessageAsync(ArraySegment<byte> payload, int chunkSize, CancellationToken cancellationToken = default(CancellationToken));
        Task SendTextMessageAsync(string text, int[] chunkSizes = null, CancellationToken cancellationToken = default(CancellationToken));
        Task SendTextMessageAsync(string text, int chunkSize, CancellationToken cancellationToken = default(CancellationToken));
        /// <summary>
        /// Both interfaces take an optional close status and reason bytes for disconnecting, while
        /// Close takes neither; the message client's Close returns a bool and the socket's returns
        /// nothing.
        /// </summary>
        Task DisconnectAsync(WebSocketCloseStatus? closeStatus = null, ArraySegment<byte> reasonPayload = default(ArraySegment<byte>), CancellationToken cancellationToken = default(CancellationToken));
        bool Close();
    }

    /// <summary>
    /// A frame-level client web socket.
    /// </summary>
    public interface IClientWebSocket : IDisposable
    {
        Uri RemoteUri { get; }
        WebSocketState State { get; }

        Task ConnectAsync(Uri uri, IReadOnlyDictionary<string, string> additionalHeaders, CancellationToken cancellationToken = default(CancellationToken));
        Task<Frame> ReceiveFrameAsync(CancellationToken cancellationToken = default(CancellationToken));
        Task SendFrameAsync(Frame frame, CancellationToken cancellationToken = default(CancellationToken));
        Task SendMultipleFramesAsync(Frame[] frames, CancellationToken cancellationToken = default(CancellationToken), CancellationToken cancelNextFrameToken = default(CancellationToken));
        Task DisconnectAsync(WebSocketCloseStatus? closeStatus = null, ArraySegment<byte> reasonPayload = default(ArraySegment<byte>), CancellationToken cancellationToken = default(CancellationToken));
        void Close();
    }

    public interface IWebSocketMessageClientSettings
    {
        TimeSpan? ConnectTimeout { get; }
        TimeSpan? SendTimeout { get; }
        TimeSpan? DisconnectTimeout { get; }
        TimeSpan? PingInterval { get; }
        TimeSpan? PingSendTimeout { get; }
        TimeSpan? UnansweredPingTimeout { get; }
        bool AnswerPings { get; }
        bool GracefulClose { get; }
    }

    public interface IWebSocketTraits
    {
        bool IsSecureWebSocketSupported { get; }
    }

    /// <summary>
    /// This platform has TLS through SslStream, so secure sockets are supported.
    /// </summary>
    public sealed class WebSocketTraits : IWebSocketTraits
    {
        /// <summary>
        /// Always true, so this implementation allows secure sockets to every caller.
        /// </summary>
        public bool IsSecureWebSocketSupported => true;
    }

    public interface IWebSocketRandom
    {
        byte[] NextRandomKeyBytes(int count);
    }

    /// <summary>
    /// Draws the handshake key bytes from the system's cryptographic generator.
    /// </summary>
    public sealed class SimpleWebSocketRandom : IWebSocketRandom
    {
        public byte[] NextRandomKeyBytes(int count)
        {
            // Returns a new array of count bytes from the cryptographic generator; zero gives an
            // empty array, and a negative count throws ArgumentOutOfRangeException.
            return System.Security.Cryptography.RandomNumberGenerator.GetBytes(count);
        }
    }

    public interface ISHA1Hash
    {
        byte[] ComputeHash(byte[] data);
    }

    public sealed class SHA1 : ISHA1Hash, IDisposable
    {
        /// <summary>
        /// Each wrapper has one hash object, made along with the wrapper and released by Dispose.
        /// Hash objects aren't thread-safe, so a wrapper should not hash on two threads at once.
        /// </summary>
        private readonly System.Security.Cryptography.SHA1 _sha1 = System.Security.Cryptography.SHA1.Create();

        public byte[] ComputeHash(byte[] data)
        {
            // Returns a new 20-byte digest of the whole array; null data throws
            // ArgumentNullException.
            return _sha1.ComputeHash(data);
        }

        public void Dispose()
        {
            // After this, ComputeHash throws ObjectDisposedException.
            _sha1.Dispose();
        }
    }
}
