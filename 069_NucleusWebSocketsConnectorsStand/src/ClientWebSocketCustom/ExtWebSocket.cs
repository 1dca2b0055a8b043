/*
 * Reads and writes RFC 6455 frames directly on a stream whose opening handshake is finished, and
 * exposes them through the WebSocket API plus an extended receive result and send overload that
 * carry the RSV1 compression flag. Receiving is a pull loop: ExtReceiveAsync reads frame headers
 * through ReadFrameHeaderAsync, answers or records control frames in HandleControlFrameAsync, and
 * then hands out unmasked payload bytes of the current data frame one buffer at a time. Every
 * write, whether data, close, ping reply or timer keep-alive, goes through WriteFrameAsync under
 * one semaphore, so frames never interleave on the stream. The state moves from Open to CloseSent
 * or CloseReceived and then to Closed, while an I/O failure or protocol violation aborts the
 * socket and disposes the stream.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Nucleus.WebSockets.ClientWebSocketCustom
{
    /// <summary>
    /// RFC 6455 framing over an open stream. Unlike the framework's socket it reports and sets
    /// the RSV1 bit that marks a permessage-deflate message, and leaves inflating and deflating to
    /// its caller. Pings are answered, and a keep-alive interval sends unsolicited pongs.
    /// </summary>
    public sealed class ExtWebSocket : WebSocket
    {
        /// <summary>
        /// Owned by the socket: Abort and Dispose both dispose it.
        /// </summary>
        private readonly Stream _stream;
        private readonly bool _isServer;
        private readonly string _subProtocol;
        /// <summary>
        /// Serializes all frame writes from SendAsync, CloseOutputAsync, ping replies and the
        /// keep-alive timer, so one frame is written whole before the next one starts.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Reused buffer for incoming headers: the two fixed bytes go first, then up to eight
        /// extended length bytes from index 2.
        /// </summary>
        private readonly byte[] _header = new byte[14];
        /// <summary>
        /// Null when the keep-alive interval is zero or negative.
        /// </summary>
        private readonly Timer _keepAliveTimer;

        /// <summary>
        /// Volatile because the keep-alive timer reads it from a thread-pool thread.
        /// </summary>
        private volatile WebSocketState _state = WebSocketState.Open;
        private WebSocketCloseStatus? _closeStatus;
        private string _closeStatusDescription;

        // Receive side: the data frame being read and the message it belongs to.
        private long _frameRemaining;
        /// <summary>
        /// FIN bit of the frame last read; a message ends only once a FIN frame has been fully
        /// delivered.
        /// </summary>
        private bool _frameFin;
        /// <summary>
        /// Null for an unmasked frame, in which case Unmask leaves the bytes unchanged.
        /// </summary>
        private byte[] _frameMask;
        /// <summary>
        /// Position within the 4-byte key, carried across partial reads of one frame.
        /// </summary>
        private long _frameMaskOffset;
        /// <summary>
        /// Type and RSV1 flag come from the first frame of a message and are reported again for
        /// each continuation; _messageOpen stays true from that first frame until its last byte is
        /// handed out.
        /// </summary>
        private WebSocketMessageType _messageType;
        private bool _messageCompressed;
        private bool _messageOpen;

        // Send side: whether the last data frame sent left its message open.
        private bool _sendInMessage;

        /// <summary>
        /// isServer decides whether outgoing frames are masked; a positive keepAliveInterval starts
        /// a timer that first fires after one interval and then repeats at that interval.
        /// </summary>
        public ExtWebSocket(Stream stream, bool isServer, string subProtocol, TimeSpan keepAliveInterval)
        {
            _stream = stream ?? throw new ArgumentNullException(nameof(stream));
            _isServer = isServer;
            _subProtocol = subProtocol;
            if (keepAliveInterval > TimeSpan.Zero)
                _keepAliveTimer = new Timer(_ => SendKeepAlive(), null, keepAliveInterval, keepAliveInterval);
        }

        public override WebSocketCloseStatus? CloseStatus => _closeStatus;
        public override string CloseStatusDescription => _closeStatusDescription;
        public override WebSocketState State => _state;
        public override string SubProtocol => _subProtocol;

        /// <summary>
        /// Plain callers get the same extended result, typed as the base result.
        /// </summary>
        public override async Task<WebSocketReceiveResult> ReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            return await ExtReceiveAsync(buffer, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Each call returns at most one buffer's worth of one data frame, so a message can take
        /// many calls and EndOfMessage marks the call that delivers its last byte. Receiving is
        /// also allowed in CloseSent, so the peer's close reply can still be read.
        /// </summary>
        public async Task<ExtWebSocketReceiveResult> ExtReceiveAsync(ArraySegment<byte> buffer, CancellationToken cancellationToken)
        {
            if (_state != WebSocketState.Open && _state != WebSocketState.CloseSent)
                throw new WebSocketException(WebSocketError.InvalidState, "Web socket can't receive in state " + _state);
            try
            {
                // Loops while no data frame is in progress: control frames are consumed here, and
                // only a close frame ends the call early. Example: a ping between two fragments is
                // answered, and the loop goes on to the next fragment's header.
                while (_frameRemaining == 0)
                {
                    var opCode = await ReadFrameHeaderAsync(cancellationToken).ConfigureAwait(false);
                    if (opCode >= 0x8)
                    {
                        var closeResult = await HandleControlFrameAsync(opCode, cancellationToken).ConfigureAwait(false);
                        if (closeResult != null)
                            return closeResult;
                        continue;
                    }
                    // An empty data frame yields a zero-count result; if its FIN bit is set, that
                    // result also ends the message.
                    if (_frameRemaining == 0)
                        return DataResult(0);
                }

                // Reads no more than the current frame holds, so the next frame's header stays in
                // the stream. Example: with a 1024-byte buffer and 3000 bytes left in a FIN frame,
                // up to 1024 bytes come back with EndOfMessage false and at least 1976 left; the
                // stream may also return fewer.
                var count = (int) Math.Min(buffer.Count, _frameRemaining);
                var read = await _stream.ReadAsync(buffer.Array, buffer.Offset, count, cancellationToken).ConfigureAwait(false);
                // Zero bytes means the peer ended the stream in the middle of a frame.
                if (read == 0)
                    throw new EndOfStreamException();
                Unmask(buffer.Array, buffer.Offset, read);
                _frameRemaining -= read;
                return DataResult(read);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // Stream failures abort the socket, including the EndOfStreamException that
                // ReadExactlyAsync raises, since that is an IOException. Protocol errors are
                // WebSocketExceptions and pass through; ProtocolError has already aborted.
                Abort();
                throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "The remote party closed the connection without completing the close handshake", ex);
            }
        }

        private ExtWebSocketReceiveResult DataResult(int count)
        {
            // A message ends only when the frame has FIN and its payload has been fully delivered;
            // clearing _messageOpen then lets the next header start a new message.
            var endOfMessage = _frameFin && _frameRemaining == 0;
            if (endOfMessage)
                _messageOpen = false;
            return new ExtWebSocketReceiveResult(count, _messageType, endOfMessage, _messageCompressed);
        }

        /// <summary>
        /// Framework overload, which never sets RSV1.
        /// </summary>
        public override Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, CancellationToken cancellationToken)
        {
            return SendAsync(buffer, messageType, endOfMessage, false, cancellationToken);
        }

        /// <summary>
        /// Sends a data frame; the first frame of a compressed message carries RSV1.
        /// </summary>
        public async Task SendAsync(ArraySegment<byte> buffer, WebSocketMessageType messageType, bool endOfMessage, bool compressed, CancellationToken cancellationToken)
        {
            // A close frame needs a status payload and a state change, and only CloseOutputAsync
            // provides both.
            if (messageType == WebSocketMessageType.Close)
                throw new ArgumentException("Close messages are sent with CloseOutputAsync", nameof(messageType));
            await _sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Data may still be sent after the peer's close has arrived (CloseReceived), but
                // not after this side has sent its own.
                if (_state != WebSocketState.Open && _state != WebSocketState.CloseReceived)
                    throw new WebSocketException(WebSocketError.InvalidState, "Web socket can't send in state " + _state);
                // While a message is open, every further frame is a continuation (opcode 0)
                // whatever messageType says, and RSV1 goes only on the first frame. Example: three
                // calls with endOfMessage false, false and true send opcodes 1, 0 and 0.
                var opCode = _sendInMessage ? 0x0 : messageType == WebSocketMessageType.Text ? 0x1 : 0x2;
                await WriteFrameAsync(opCode, endOfMessage, compressed && !_sendInMessage, buffer, cancellationToken).ConfigureAwait(false);
                // Updated only after the write succeeded; a failed write has already aborted the
                // socket.
                _sendInMessage = !endOfMessage;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        /// <summary>
        /// Sends the close frame; after the peer's close frame was received this completes the
        /// handshake.
        /// </summary>
        public override async Task CloseOutputAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        {
            // Taken so the close frame cannot land inside a data frame that another caller is
            // writing.
            await _sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Returns quietly once this side's close has been sent or the socket is closed or
                // aborted, so a repeated call does nothing.
                if (_state != WebSocketState.Open && _state != WebSocketState.CloseReceived)
                    return;
                var reason = Encoding.UTF8.GetBytes(statusDescription ?? string.Empty);
                var payload = new byte[2 + reason.Length];
                // The status code goes first as two big-endian bytes, followed by the UTF-8
                // reason. Example: 1000 (NormalClosure) gives 0x03 0xE8.
                payload[0] = (byte) ((int) closeStatus >> 8);
                payload[1] = (byte) closeStatus;
                Array.Copy(reason, 0, payload, 2, reason.Length);
                await WriteFrameAsync(0x8, true, false, new ArraySegment<byte>(payload), cancellationToken).ConfigureAwait(false);
                // If the peer's close came first, this reply completes the handshake; otherwise
                // the socket waits in CloseSent for the peer's close.
                _state = _state == WebSocketState.CloseReceived ? WebSocketState.Closed : WebSocketState.CloseSent;
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public override async Task CloseAsync(WebSocketCloseStatus closeStatus, string statusDescription, CancellationToken cancellationToken)
        {
            await CloseOutputAsync(closeStatus, statusDescription, cancellationToken).ConfigureAwait(false);
            // Keeps reading until the peer's close frame moves the state to Closed. Data frames
            // that arrive in the meantime land in this scratch buffer and are dropped. If the peer
            // had already closed, the loop never runs.
            var scratch = new ArraySegment<byte>(new byte[1024]);
            while (_state == WebSocketState.CloseSent)
                await ExtReceiveAsync(scratch, cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Keeps Closed after a finished handshake and otherwise marks Aborted; it also stops the
        /// timer and disposes the stream.
        /// </summary>
        public override void Abort()
        {
            if (_state != WebSocketState.Closed)
                _state = WebSocketState.Aborted;
            _keepAliveTimer?.Dispose();
            _stream.Dispose();
        }

        /// <summary>
        /// Unlike Abort, this ends in Closed unless the socket was already aborted.
        /// </summary>
        public override void Dispose()
        {
            if (_state != WebSocketState.Aborted)
                _state = WebSocketState.Closed;
            _keepAliveTimer?.Dispose();
            _stream.Dispose();
        }

        /// <summary>
        /// Reads one header, resets the per-frame fields and returns the opcode. Example: the bytes
        /// 0x82 0x7E 0x01 0x2C are a final, unmasked binary frame of 300 bytes.
        /// </summary>
        private async Task<int> ReadFrameHeaderAsync(CancellationToken cancellationToken)
        {
            await _stream.ReadExactlyAsync(_header, 0, 2, cancellationToken).ConfigureAwait(false);
            var fin = (_header[0] & 0x80) != 0;
            var rsv1 = (_header[0] & 0x40) != 0;
            var opCode = _header[0] & 0x0F;
            var masked = (_header[1] & 0x80) != 0;
            long length = _header[1] & 0x7F;
            // 126 and 127 are markers for a 16-bit or a 64-bit big-endian length in the bytes that
            // follow.
            if (length == 126)
            {
                await _stream.ReadExactlyAsync(_header, 2, 2, cancellationToken).ConfigureAwait(false);
                length = (_header[2] << 8) | _header[3];
            }
            else if (length == 127)
            {
                await _stream.ReadExactlyAsync(_header, 2, 8, cancellationToken).ConfigureAwait(false);
                length = 0;
                for (var i = 2; i < 10; i++)
                    length = (length << 8) | _header[i];
                // If the top bit of the 64-bit length is set, the long turns negative after the
                // shifts, and that is how the 63-bit limit is checked.
                if (length < 0)
                    throw ProtocolError("The most significant bit of a 64-bit payload length must be 0");
            }
            _frameMask = null;
            // Masked frames are accepted as well; their key follows the length.
            if (masked)
            {
                _frameMask = new byte[4];
                await _stream.ReadExactlyAsync(_frameMask, 0, 4, cancellationToken).ConfigureAwait(false);
            }
            _frameMaskOffset = 0;
            _frameRemaining = length;
            _frameFin = fin;

            // Control frames return before the message bookkeeping, so a ping or close between
            // fragments leaves the open message untouched.
            if (opCode >= 0x8)
            {
                // Control frames must be final and at most 125 bytes long, which also bounds the
                // buffer that HandleControlFrameAsync allocates.
                if (!fin || length > 125)
                    throw ProtocolError("Control frames must not be fragmented and must carry 125 bytes or less");
                return opCode;
            }
            // A continuation needs an open message, and a new text or binary frame needs none;
            // opcodes 3 to 7 are rejected.
            if (opCode == 0x0)
            {
                if (!_messageOpen)
                    throw ProtocolError("Continuation frame without a message to continue");
            }
            else if (opCode == 0x1 || opCode == 0x2)
            {
                if (_messageOpen)
                    throw ProtocolError("New data frame while a fragmented message is still open");
                _messageOpen = true;
                _messageType = opCode == 0x1 ? WebSocketMessageType.Text : WebSocketMessageType.Binary;
                // RSV1 is read from the first frame of a message only, since permessage-deflate
                // sets it there.
                _messageCompressed = rsv1;
            }
            else
            {
                throw ProtocolError("Unknown opcode " + opCode);
            }
            return opCode;
        }

        /// <summary>
        /// Reads the whole control payload at once and marks the frame consumed. It returns a
        /// result only for a close frame; null tells the receive loop to carry on.
        /// </summary>
        private async Task<ExtWebSocketReceiveResult> HandleControlFrameAsync(int opCode, CancellationToken cancellationToken)
        {
            var payload = new byte[_frameRemaining];
            await _stream.ReadExactlyAsync(payload, 0, payload.Length, cancellationToken).ConfigureAwait(false);
            Unmask(payload, 0, payload.Length);
            _frameRemaining = 0;

            switch (opCode)
            {
                case 0x9:
                    // The pong echoes the ping payload. It takes the send lock so it cannot land
                    // inside a data frame being written, and it is skipped once this side has sent
                    // its close.
                    await _sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                    try
                    {
                        if (_state == WebSocketState.Open || _state == WebSocketState.CloseReceived)
                            await WriteFrameAsync(0xA, true, false, new ArraySegment<byte>(payload), cancellationToken).ConfigureAwait(false);
                    }
                    finally
                    {
                        _sendLock.Release();
                    }
                    return null;
                // Pongs, solicited or not, are read and ignored.
                case 0xA:
                    return null;
                case 0x8:
                    // A close payload is either empty or holds at least the two status bytes; an
                    // empty one is reported as Empty with an empty description.
                    if (payload.Length == 1)
                        throw ProtocolError("Close frame payload of one byte");
                    _closeStatus = payload.Length >= 2 ? (WebSocketCloseStatus) ((payload[0] << 8) | payload[1]) : WebSocketCloseStatus.Empty;
                    _closeStatusDescription = payload.Length > 2 ? Encoding.UTF8.GetString(payload, 2, payload.Length - 2) : string.Empty;
                    // If this side had already sent its close, the handshake is now complete;
                    // otherwise CloseReceived still allows sends until CloseOutputAsync replies.
                    _state = _state == WebSocketState.CloseSent ? WebSocketState.Closed : WebSocketState.CloseReceived;
                    return new ExtWebSocketReceiveResult(0, WebSocketMessageType.Close, true, false, _closeStatus, _closeStatusDescription);
                // Control opcodes 0xB to 0xF are reserved.
                default:
                    throw ProtocolError("Unknown control opcode " + opCode);
            }
        }

        /// <summary>
        /// XORs with the key from the point where the previous chunk of the same frame stopped.
        /// Example: after reading 3 bytes and then 5, the second chunk starts at key byte 3.
        /// </summary>
        private void Unmask(byte[] bytes, int offset, int count)
        {
            if (_frameMask == null)
                return;
            for (var i = 0; i < count; i++)
                bytes[offset + i] ^= _frameMask[(_frameMaskOffset + i) & 3];
            _frameMaskOffset += count;
        }

        /// <summary>
        /// Header, masking key and payload go out in one write; a client masks every frame.
        /// </summary>
        private async Task WriteFrameAsync(int opCode, bool fin, bool rsv1, ArraySegment<byte> payload, CancellationToken cancellationToken)
        {
            // Builds the whole frame in one array. Example: a 300-byte client frame needs 2 length
            // bytes and 4 key bytes, which makes an 8-byte header whose byte 1 is 0x80|126,
            // followed by the length bytes 0x01 0x2C.
            var length = payload.Count;
            var mask = !_isServer;
            // Lengths up to 125 fit in byte 1; lengths up to 65535 take 2 extra bytes, and
            // anything larger takes 8.
            var lengthBytes = length <= 125 ? 0 : length <= ushort.MaxValue ? 2 : 8;
            var headerLength = 2 + lengthBytes + (mask ? 4 : 0);
            var frame = new byte[headerLength + length];
            frame[0] = (byte) ((fin ? 0x80 : 0) | (rsv1 ? 0x40 : 0) | opCode);
            frame[1] = (byte) ((mask ? 0x80 : 0) | (lengthBytes == 0 ? length : lengthBytes == 2 ? 126 : 127));
            for (var i = 0; i < lengthBytes; i++)
                frame[2 + i] = (byte) ((long) length >> (8 * (lengthBytes - 1 - i)));
            if (length > 0)
                Array.Copy(payload.Array, payload.Offset, frame, headerLength, length);
            if (mask)
            {
                // A fresh random key is drawn for each frame, and masking happens in the copy, so
                // the caller's buffer is left unchanged.
                var key = RandomNumberGenerator.GetBytes(4);
                Array.Copy(key, 0, frame, 2 + lengthBytes, 4);
                for (var i = 0; i < length; i++)
                    frame[headerLength + i] ^= key[i & 3];
            }
            try
            {
                // Flushed at once so that pings' replies and keep-alives are not held back in a
                // buffered stream.
                await _stream.WriteAsync(frame, 0, frame.Length, cancellationToken).ConfigureAwait(false);
                await _stream.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // A failed write leaves the stream unusable, so the socket is aborted before the
                // error is reported.
                Abort();
                throw new WebSocketException(WebSocketError.ConnectionClosedPrematurely, "Connection lost while sending", ex);
            }
        }

        /// <summary>
        /// Runs from the timer as async void, so every exception has to be caught here; one that
        /// escaped would be raised on the thread pool. It sends an empty, unsolicited pong only
        /// while fully Open, and holds the send lock while doing so.
        /// </summary>
        private async void SendKeepAlive()
        {
            try
            {
                await _sendLock.WaitAsync().ConfigureAwait(false);
                try
                {
                    if (_state == WebSocketState.Open)
                        await WriteFrameAsync(0xA, true, false, new ArraySegment<byte>(new byte[0]), CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    _sendLock.Release();
                }
            }
            catch (Exception)
            {
                // A failed keep-alive shows up on the next receive or send.
            }
        }

        /// <summary>
        /// Aborts first, so the caller only has to throw the returned exception.
        /// </summary>
        private WebSocketException ProtocolError(string message)
        {
            Abort();
            return new WebSocketException(WebSocketError.Faulted, message);
        }
    }
}
