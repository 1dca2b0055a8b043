/*
 * Builds outgoing WebSocket frames (single, close, text and fragmented), and checks and joins a
 * received fragmented message. Every builder ends in CreateAndInitializeFrame, which sets opcode
 * and Fin, encodes the payload length into the 7-bit field plus an extended field, and can mask
 * with a key drawn from a shared Random under a lock. Fragmenting first slices the payload into
 * segments over the same array from a list of chunk sizes, which UniformChunkSizes can compute,
 * then yields one frame per slice.
 */
using System.Text;
using System.Linq;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;

namespace WebSockets {
    internal static class FrameHelper {
        private static readonly object RandomSyncRoot = new object();
        private static readonly Random Random = new Random();
        private static readonly byte[] EmptyBytes = new byte[0];
        /// <summary>
        /// Shared zero-length segment used whenever a frame has no payload or is given a null
        /// array.
        /// </summary>
        private static readonly ArraySegment<byte> EmptyPayload = new ArraySegment<byte>(EmptyBytes);

        public static Frame CloneFrame(Frame frame, bool clonePayload = false) {
            if (frame == null)
                throw new ArgumentNullException("frame");
            return frame.Clone(clonePayload);
        }

        public static Frame MakeFrame(FrameOpCode frameOpCode) {
            return MakeFrame(frameOpCode, EmptyPayload, false);
        }

        public static Frame MakeFrame(FrameOpCode frameOpCode, byte[] payload, bool mask) {
            // A null array becomes the empty payload, so the frame still gets a segment with a
            // real array.
            return MakeFrame(frameOpCode, payload != null ? new ArraySegment<byte>(payload) : EmptyPayload, mask);
        }

        public static Frame MakeFrame(FrameOpCode frameOpCode, ArraySegment<byte> payload, bool mask) {
            return CreateAndInitializeFrame(frameOpCode, payload, true, mask);
        }

        public static Frame MakeCloseFrame(bool mask) {
            return MakeFrame(FrameOpCode.Close, EmptyPayload, mask);
        }

        public static Frame MakeCloseFrame(WebSocketCloseStatus? closeStatus, ArraySegment<byte> payload, bool mask) {
            // The 123-byte limit leaves room for the two status bytes inside the 125-byte control
            // frame cap.
            if (closeStatus != null && payload.Count > 123)
                throw new ArgumentException("All control frames MUST have a payload length of 125 bytes or less. (Close frame that has a close status can't have more than 123 bytes of payload)", "payload");
            // A reason without a status is rejected, since a close payload must begin with the
            // status code.
            if (payload.Count > 0 && closeStatus == null)
                throw new ArgumentException("If there is a body, the first two bytes of the body MUST be a 2-byte unsigned integer(in network byte order) representing a status code", "closeStatus");
            var closePayload = MakeCloseFramePayload(closeStatus, payload);
            var frame = MakeFrame(FrameOpCode.Close, closePayload, mask);
            frame.CloseStatus = closeStatus;
            return frame;
        }

        public static Frame MakeTextFrame(string text, bool mask) {
            return CreateAndInitializeFrame(FrameOpCode.Text, Encoding.UTF8.GetBytes(text), true, mask);
        }

        public static IEnumerable<Frame> MakeFragmentedTextFrames(string text, int[] chunkSizes, bool mask) {
            return MakeFragmentedFrames(FrameOpCode.Text, Encoding.UTF8.GetBytes(text), chunkSizes, mask);
        }

        public static IEnumerable<Frame> MakeFragmentedTextFrames(string text, int chunkSize, bool mask) {
            var payload = Encoding.UTF8.GetBytes(text);
            // The text is encoded once, and the same bytes are used both for the chunk sizes and
            // for the frames.
            var chunkSizes = UniformChunkSizes(new ArraySegment<byte>(payload), chunkSize);
            return MakeFragmentedFrames(FrameOpCode.Text, payload, chunkSizes, mask);
        }

        public static IEnumerable<Frame> MakeFragmentedBinaryFrames(ArraySegment<byte> payload, int[] chunkSizes, bool mask) {
            return MakeFragmentedFrames(FrameOpCode.Binary, payload, chunkSizes, mask);
        }

        public static byte[] GetPayloadFromFragmentedFrames(IReadOnlyList<Frame> frames) {
            // Validation runs first, so the loops below work on a non-empty list whose frames all
            // passed the HasPayload check.
            ValidateFragmentedMessage(frames);
            var frameCount = frames.Count;
            var totalLength = 0;
            // The first pass sums the lengths so the result is allocated once. The second pass
            // copies each segment in order at a running offset.
            for (var frameIndex = 0; frameIndex < frameCount; frameIndex++) {
                totalLength += frames[frameIndex].Payload.Count;
            }
            var payloadBytes = new byte[totalLength];
            var offset = 0;
            for (var frameIndex = 0; frameIndex < frameCount; frameIndex++) {
                var frame = frames[frameIndex];
                var count = frame.Payload.Count;
                Array.Copy(frame.Payload.Array, frame.Payload.Offset, payloadBytes, offset, count);
                offset += count;
            }
            return payloadBytes;
        }

        public static void ValidateFragmentedMessage(IReadOnlyList<Frame> frames) {
            if (frames == null)
                throw new ArgumentNullException("frames");
            var frameCount = frames.Count;
            if (frameCount == 0)
                throw new WebSocketProtocolException("Fragmented message can't have zero fragments");
            var lastIndex = frameCount - 1;
            var firstFrame = frames[0];
            var lastFrame = frames[lastIndex];
            // Together with the first-frame check, this makes a one-frame list always fail, since
            // that frame would need Fin both set and clear. A valid message therefore has at least
            // two frames.
            if (!lastFrame.Fin || lastFrame.OpCode != FrameOpCode.Continuation)
                throw new WebSocketProtocolException("A fragmented message MUST BE terminated by a single frame with the FIN bit set and an opcode" +
                    " of 0");
            if (firstFrame.Fin || firstFrame.OpCode == FrameOpCode.Continuation)
                throw new WebSocketProtocolException("A fragmented message MUST start with a single frame with the FIN bit clear and an opcode" +
                    " other than 0");
            // Per frame, only the Fin flag and payload presence are checked, and the last frame is
            // exempt from the Fin test.
            for (var frameIndex = 0; frameIndex < frameCount; frameIndex++) {
                if (frameIndex != lastIndex && frames[frameIndex].Fin)
                    throw new WebSocketProtocolException("FIN bit should be clear for all frames except last");
                if (!frames[frameIndex].HasPayload)
                    throw new ArgumentException("Null payload", "frames");
            }
        }

        public static int[] UniformChunkSizes(ArraySegment<byte> payload, int chunkSize) {
            if (chunkSize <= 0)
                throw new ArgumentOutOfRangeException("chunkSize", chunkSize, "Chunk size is less than or equal zero");
            var payloadLength = payload.Count;
            // The remainder slot is always present. So 10 bytes at size 4 give [4, 4, 2], while 8
            // bytes give [4, 4, 0], which ends in a zero-length chunk and so an empty final frame.
            // An empty payload gives [0], which makes one unfragmented frame.
            var fullChunkCount = payloadLength / chunkSize;
            var lastChunkSize = checked(payloadLength - fullChunkCount * chunkSize);
            var chunkSizes = new int[fullChunkCount + 1];
            for (var chunkIndex = 0; chunkIndex < fullChunkCount; chunkIndex++) {
                chunkSizes[chunkIndex] = chunkSize;
            }
            chunkSizes[fullChunkCount] = lastChunkSize;
            return chunkSizes;
        }

        public static int[] UniformChunkSizes(string text, int chunkSize) {
            // Counts UTF-8 bytes without encoding, so the sizes match the bytes
            // MakeFragmentedTextFrames builds from the same text.
            var textLength = Encoding.UTF8.GetByteCount(text);
            var fullChunkCount = textLength / chunkSize;
            var lastChunkSize = checked(textLength - fullChunkCount * chunkSize);
            var chunkSizes = new int[fullChunkCount + 1];
            for (var chunkIndex = 0; chunkIndex < fullChunkCount; chunkIndex++) {
                chunkSizes[chunkIndex] = chunkSize;
            }
            chunkSizes[fullChunkCount] = lastChunkSize;
            return chunkSizes;
        }

        private static IEnumerable<Frame> MakeFragmentedFrames(FrameOpCode frameOpCode, byte[] payload, int[] chunkSizes, bool mask) {
            return MakeFragmentedFrames(frameOpCode, new ArraySegment<byte>(payload), chunkSizes, mask);
        }

        /// <summary>
        /// Because this is an iterator method, none of the checks below run until the caller starts
        /// enumerating. A null size list, a control opcode or a bad sum therefore throws on the
        /// first MoveNext, not at the call.
        /// </summary>
        [SuppressMessage("Microsoft.Reliability", "CA2000", Justification = "False positive")]
        private static IEnumerable<Frame> MakeFragmentedFrames(FrameOpCode frameOpCode, ArraySegment<byte> payload, int[] chunkSizes, bool mask) {
            if (chunkSizes == null)
                throw new ArgumentNullException("chunkSizes");
            if (frameOpCode.IsControlOpCode())
                throw new WebSocketProtocolException("Control frames MUST NOT be fragmented");
            var payloadOffset = 0;
            var payloadChunks = new ArraySegment<byte>[chunkSizes.Length];
            // Every chunk is checked and sliced before the first frame is yielded, so a bad size
            // list throws before any frame is produced. The slices share the caller's array.
            for (var chunkIndex = 0; chunkIndex < chunkSizes.Length; chunkIndex++) {
                var chunkSize = chunkSizes[chunkIndex];
                if (payloadOffset + chunkSize > payload.Count)
                    throw new ArgumentException("Chunk sizes sum gerater than payload length", "chunkSizes");
                payloadChunks[chunkIndex] = new ArraySegment<byte>(payload.Array, payload.Offset + payloadOffset, chunkSize);
                payloadOffset += chunkSize;
            }
            if (payloadOffset != payload.Count)
                throw new ArgumentException("Chunk sizes sum is not equal to payload length", "chunkSizes");
            var lastChunkIndex = payloadChunks.Length - 1;
            // Only the first frame carries the given opcode, and only the last has Fin set. Text
            // sizes [4, 4, 2] give Text without Fin, Continuation without Fin, then Continuation
            // with Fin. A single chunk is both first and last, giving one ordinary frame.
            for (var chunkIndex = 0; chunkIndex < payloadChunks.Length; chunkIndex++) {
                var chunk = payloadChunks[chunkIndex];
                var chunkIsFirst = chunkIndex == 0;
                var chunkIsLast = chunkIndex == lastChunkIndex;
                var chunkFrame = CreateAndInitializeFrame(chunkIsFirst ? frameOpCode : FrameOpCode.Continuation, chunk, chunkIsLast, mask);
                yield return chunkFrame;
            }
        }

        private static byte[] MakeCloseFramePayload(WebSocketCloseStatus? closeStatus, ArraySegment<byte> originalPayload) {
            // The status bytes go first, followed by a copy of the reason in a new array. A status
            // alone returns just its two bytes, and no status returns the shared empty array.
            if (closeStatus != null) {
                var closeStatusBytes = closeStatus.ToCloseStatusBytes();
                if (originalPayload.Count > 0) {
                    var newPayload = new byte[originalPayload.Count + 2];
                    Array.Copy(closeStatusBytes, 0, newPayload, 0, 2);
                    Array.Copy(originalPayload.Array, originalPayload.Offset, newPayload, 2, originalPayload.Count);
                    return newPayload;
                }
                return closeStatusBytes;
            }
            return EmptyBytes;
        }

        private static Frame CreateAndInitializeFrame(FrameOpCode frameOpCode, byte[] payload, bool fin, bool mask) {
            return CreateAndInitializeFrame(frameOpCode, new ArraySegment<byte>(payload), fin, mask);
        }
        
        private static Frame CreateAndInitializeFrame(FrameOpCode frameOpCode, ArraySegment<byte> payload, bool fin, bool mask) {
            var frame = new Frame {
                OpCode = frameOpCode,
                Fin = fin
            };
            // MaskFrame runs only after Payload and the length fields have been set.
            SetPayloadAndLength(frame, payload);
            if (mask)
                MaskFrame(frame);
            return frame;
        }
        
        private static void MaskFrame(Frame frame) {
            // Random is not thread-safe, so key draws from different threads are serialized here.
            lock (RandomSyncRoot) {
                frame.MaskingKey = Random.Next();
            }
            frame.MaskIfNotMasked();
        }
        
        private static void SetPayloadAndLength(Frame frame, ArraySegment<byte> payload) {
            // A default ArraySegment has a null array, so it is swapped for the shared empty
            // payload.
            if (payload.Array == null)
                payload = EmptyPayload;
            if (frame.IsControlFrame && payload.Count > 125)
                throw new WebSocketProtocolException("All control frames MUST have a payload length of 125 bytes or less");
            var realPayloadLength = payload.Count;
            // Lengths up to 125 go straight into PayloadLength. Up to 65535 uses marker 126 with
            // the 16-bit field, and anything larger uses marker 127 with the 64-bit field. For
            // example, 300 bytes give 126 and 300, and 70000 bytes give 127 and 70000.
            if (realPayloadLength <= 125) {
                frame.PayloadLength = checked((byte)payload.Count);
                frame.PayloadLengthExtendedShort = 0;
                frame.PayloadLengthExtendedLong = 0;
            } else if (realPayloadLength <= 65535) {
                frame.PayloadLength = 126;
                frame.PayloadLengthExtendedShort = checked((ushort)realPayloadLength);
            } else {
                frame.PayloadLength = 127;
                frame.PayloadLengthExtendedLong = realPayloadLength;
            }
            frame.Payload = payload;
        }
    }
}
