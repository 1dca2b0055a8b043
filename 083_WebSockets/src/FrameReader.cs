/*
 * Parses one WebSocket frame at a time from a stream. It reads the two header bytes, then the
 * extended length and masking key when the header calls for them, then the payload, and unmasks it
 * unless UnmaskOnRead is off. Fixed-size header fields all land in one 8-byte buffer owned by the
 * instance, so one reader must not run two reads at once. Every read goes through ReadMore, which
 * loops until the exact count arrives and treats end of stream as a reset connection.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using WebSockets.Sockets;

namespace WebSockets {
    internal sealed class FrameReader {
        /// <summary>
        /// Payloads are held in one byte array, which caps lengths at int.MaxValue.
        /// </summary>
        private const int MaxSupportedPayloadSize = int.MaxValue;
        private const int InitialPayloadBufferSize = 64 * 1024;
        /// <summary>
        /// Scratch space for header fields, sized for the largest one, the 64-bit extended length.
        /// </summary>
        private readonly byte[] _buffer = new byte[8];

        // If we still receive non-masked frame, return it as is
        // or set this flag to false and receive bytes as is for custom handling
        public bool UnmaskOnRead { get; set; } = true;

        public async Task<Frame> ReadFrameAsync(Stream stream, CancellationToken cancellationToken = default) {
            if (stream == null)
                throw new ArgumentNullException("stream");
            if (!stream.CanRead)
                throw new ArgumentException("Stream is not readable");
            // Cancellation is checked here and after the payload, and is also passed into every
            // stream read.
            cancellationToken.ThrowIfCancellationRequested();
            var firstTwoBytes = await ReadFirstTwoBytesAsync(stream, cancellationToken);
            var frame = new Frame {
                // First byte
                Fin = (firstTwoBytes.FirstByte & 128) == 128,
                Rsv1 = (firstTwoBytes.FirstByte & 64) == 64,
                Rsv2 = (firstTwoBytes.FirstByte & 32) == 32,
                Rsv3 = (firstTwoBytes.FirstByte & 16) == 16,
                OpCode = (FrameOpCode)(firstTwoBytes.FirstByte & 15),
                // Second byte
                Masked = (firstTwoBytes.SecondByte & 128) == 128,
                PayloadLength = (byte)(firstTwoBytes.SecondByte & 127)
            };
            long realPayloadLength;
            // The 7-bit field is the length itself up to 125. A value of 126 means a 16-bit length
            // follows, and 127 means a 64-bit length follows.
            if (frame.PayloadLength <= 125) {
                realPayloadLength = frame.PayloadLength;
            } else if (frame.PayloadLength == 126) {
                var shortLength = await ReadShortExtendedPayloadLengthAsync(stream, cancellationToken);
                frame.PayloadLengthExtendedShort = shortLength;
                realPayloadLength = frame.PayloadLengthExtendedShort;
            } else if (frame.PayloadLength == 127) {
                var longLength = await ReadLongExtendedPayloadLengthAsync(stream, cancellationToken);
                // A value above Int64.MaxValue has its top bit set, which the frame format
                // forbids.
                if (longLength > Int64.MaxValue)
                    throw new WebSocketProtocolException(
                        "Payload Length of 8 bytes interpreted as a 64-bit unsigned integer (the most significant bit MUST be 0)");
                realPayloadLength = (long)longLength & Int64.MaxValue;
                frame.PayloadLengthExtendedLong = realPayloadLength;
            } else {
                throw new WebSocketProtocolException("Invalid payload length");
            }
            if (realPayloadLength > MaxSupportedPayloadSize) {
                throw new WebSocketMessageTooLongException("Payload length of more than 2 GB is not supported");
            }
            if (frame.Masked) {
                var maskingKey = await ReadMaskAsync(stream, cancellationToken);
                frame.MaskingKey = maskingKey;
            }
            var payload = await ReadPayloadBytesAsync(stream, realPayloadLength, cancellationToken);
            frame.Payload = payload;
            if (UnmaskOnRead) {
                frame.UnmaskIfMasked();
            }
            cancellationToken.ThrowIfCancellationRequested();
            return frame;
        }

        /// <summary>
        /// Holds copies of the two header bytes, so later reads into the shared buffer cannot
        /// change them.
        /// </summary>
        private struct FirstTwoBytes {
            public readonly byte FirstByte;
            public readonly byte SecondByte;

            public FirstTwoBytes(byte firstByte, byte secondByte) {
                FirstByte = firstByte;
                SecondByte = secondByte;
            }
        }

        private async Task<FirstTwoBytes> ReadFirstTwoBytesAsync(Stream stream, CancellationToken cancellationToken) {
            await ReadMore(stream, _buffer, 0, 2, false, cancellationToken);
            return new FirstTwoBytes(_buffer[0], _buffer[1]);
        }

        private async Task<ushort> ReadShortExtendedPayloadLengthAsync(Stream stream, CancellationToken cancellationToken) {
            var read = await ReadMore(stream, _buffer, 0, 2, true, cancellationToken);
            // ReadMore reversed the bytes on little-endian hosts, so this reads network order:
            // 0x01, 0x2C becomes 300.
            return BitConverter.ToUInt16(read.Array, read.Offset);
        }

        private async Task<int> ReadMaskAsync(Stream stream, CancellationToken cancellationToken) {
            // The four key bytes are not reordered, so the int holds them in wire order as laid
            // out by this machine.
            var read = await ReadMore(stream, _buffer, 0, 4, false, cancellationToken);
            return BitConverter.ToInt32(read.Array, read.Offset);
        }

        private async Task<ulong> ReadLongExtendedPayloadLengthAsync(Stream stream, CancellationToken cancellationToken) {
            var read = await ReadMore(stream, _buffer, 0, 8, true, cancellationToken);
            return BitConverter.ToUInt64(read.Array, read.Offset);
        }

        private static async Task<ArraySegment<byte>> ReadPayloadBytesAsync(Stream stream, long payloadLength, CancellationToken cancellationToken) {
            if (payloadLength > MaxSupportedPayloadSize) {
                throw new WebSocketMessageTooLongException("Payload length of more than 2 GB is not supported");
            }
            var length = (int)payloadLength;
            // Grow the buffer as bytes actually arrive instead of trusting the announced length up front
            var buffer = new byte[Math.Min(length, InitialPayloadBufferSize)];
            var filled = 0;
            // The buffer starts at the smaller of length and 64 KiB and doubles up to length. A
            // 200000-byte payload fills 65536 bytes, grows to 131072, then to 200000. A zero
            // length skips the loop and returns an empty segment.
            while (filled < length) {
                if (filled == buffer.Length) {
                    var grown = new byte[(int)Math.Min((long)buffer.Length * 2, length)];
                    Array.Copy(buffer, 0, grown, 0, filled);
                    buffer = grown;
                }
                await ReadMore(stream, buffer, filled, buffer.Length - filled, false, cancellationToken);
                // ReadMore returns only once the requested range is filled, so the buffer is now
                // full.
                filled = buffer.Length;
            }
            return new ArraySegment<byte>(buffer, 0, length);
        }

        private static async Task<ArraySegment<byte>> ReadMore(Stream stream, byte[] buffer, int offset, int count, bool preserveEndianness, CancellationToken cancellationToken) {
            if (stream == null)
                throw new ArgumentNullException("stream");
            buffer.ValidateBuffer(offset, count);
            var initialOffset = offset;
            var bytesLeft = count;
            while (bytesLeft > 0) {
                // A stream read may return fewer bytes than asked for, hence the loop.
                var bytesRead = await stream.ReadAsync(buffer, offset, bytesLeft, cancellationToken);
                if (bytesRead == 0)
                    throw new CustomSocketException("Connection closed by the remote host", SocketError.ConnectionReset);
                offset += bytesRead;
                bytesLeft -= bytesRead;
            }
            if (bytesLeft < 0)
                throw new InvalidOperationException();
            // Multi-byte lengths arrive big-endian, and reversing them in place lets BitConverter
            // read them on little-endian hosts.
            if (preserveEndianness && BitConverter.IsLittleEndian)
                Array.Reverse(buffer, initialOffset, count);
            // The segment points into the caller's buffer, so it must be read before that buffer
            // is reused.
            return new ArraySegment<byte>(buffer, initialOffset, count);
        }
    }
}
