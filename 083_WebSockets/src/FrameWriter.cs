/*
 * Checks a frame against the masking and control-frame rules, then builds the whole frame in one
 * byte array and writes and flushes it. The frame's 7-bit length code decides how many extended
 * length bytes follow the two header bytes, and the masked flag decides whether four key bytes
 * follow them.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace WebSockets
{
    /// <summary>
    /// Writes a frame as RFC 6455 section 5.2 lays it out: the two header bytes, the extended
    /// length in network order, the masking key, then the payload, in one write.
    /// </summary>
    internal sealed class FrameWriter : IDisposable
    {
        /// <summary>
        /// A client must mask every frame it sends (section 5.1).
        /// </summary>
        public bool IsClient { get; set; }

        public async Task WriteFrameAsync(Stream stream, Frame frame, CancellationToken cancellationToken = default)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            if (frame == null)
                throw new ArgumentNullException(nameof(frame));
            if (IsClient && !frame.Masked)
                throw new WebSocketProtocolException("A client MUST mask all frames that it sends to the server");
            // Control frames must be final and carry at most 125 bytes, so a control frame never
            // needs extended length bytes.
            if (frame.IsControlFrame && (!frame.Fin || frame.GetRealPayloadLength() > 125))
                throw new WebSocketProtocolException("Control frames MUST NOT be fragmented and MUST have a payload length of 125 bytes or less");

            var payloadLength = (int) frame.GetRealPayloadLength();
            // Length code 126 means a 16-bit length follows and 127 a 64-bit one; a 300-byte
            // payload has code 126, so it gets two extended bytes.
            var extendedLength = frame.PayloadLength == 126 ? 2 : frame.PayloadLength == 127 ? 8 : 0;
            var headerLength = 2 + extendedLength + (frame.Masked ? 4 : 0);
            var bytes = new byte[headerLength + payloadLength];
            bytes[0] = frame.FirstByte();
            bytes[1] = frame.SecondByte();
            var length = (ulong) payloadLength;
            // The length is written big-endian: for 300 the loop writes 300 >> 8 = 1, then 300
            // cast to a byte, which is 44.
            for (var i = 0; i < extendedLength; i++)
                bytes[2 + i] = (byte) (length >> (8 * (extendedLength - 1 - i)));
            if (frame.Masked)
                Array.Copy(BitConverter.GetBytes(frame.MaskingKey), 0, bytes, 2 + extendedLength, 4);
            if (payloadLength > 0)
                Array.Copy(frame.Payload.Array, frame.Payload.Offset, bytes, headerLength, payloadLength);

            await stream.WriteAsync(bytes, 0, bytes.Length, cancellationToken);
            await stream.FlushAsync(cancellationToken);
        }

        public void Dispose()
        {
        }
    }
}
