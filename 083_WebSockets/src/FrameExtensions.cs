/*
 * Maps frame opcodes to display names, tests for control opcodes, packs a frame's fields into its
 * two wire header bytes, and turns a close status into two big-endian bytes.
 */
using System;
using System.Collections.Generic;

namespace WebSockets {
    internal static class FrameExtensions {
        private static readonly Dictionary<FrameOpCode, string> OpCodeNames;
        static FrameExtensions() {
            OpCodeNames = new Dictionary<FrameOpCode, string> {
                {FrameOpCode.Binary, "Binary"},
                {FrameOpCode.Close, "Close"},
                {FrameOpCode.Continuation, "Continuation"},
                {FrameOpCode.Ping, "Ping"},
                {FrameOpCode.Pong, "Pong"},
                {FrameOpCode.Text, "Text"}
            };
        }

        public static bool IsControlOpCode(this FrameOpCode frameOpCode) {
            // True only when every bit of ControlFrameBit is set in the opcode.
            return (frameOpCode & FrameOpCode.ControlFrameBit) == FrameOpCode.ControlFrameBit;
        }

        public static string ToOpCodeName(this FrameOpCode opCode) {
            string name;
            if (!OpCodeNames.TryGetValue(opCode, out name))
                return "Unknown";
            return name;
        }

        public static byte FirstByte(this Frame frame) {
            // Bits from the top are Fin 0x80, then the reserved flags 0x40, 0x20 and 0x10, with
            // the opcode kept to its low four bits. For example, Fin set with opcode value 1 gives
            // 0x81.
            return unchecked((byte)(
                  (0x00) |
                  (frame.Fin ? 0x80 : 0x00) |
                  (frame.Rsv1 ? 0x40 : 0x00) | 
                  (frame.Rsv2 ? 0x20 : 0x00) |
                  (frame.Rsv3 ? 0x10 : 0x00) | 
                  ((byte)(frame.OpCode) & 0x0f)));
        }

        public static byte SecondByte(this Frame frame) {
            // PayloadLength holds the real length up to 125 or the marker 126 or 127, so only its
            // 7 bits go here. The mask flag takes the top bit.
            return unchecked((byte)(
                  (0x00) |
                  ((byte)(frame.PayloadLength) & 127) |
                  (frame.Masked ? 0x80 : 0x00)));
        }

        public static long GetRealPayloadLength(this Frame frame) {
            return frame.HasPayload ? frame.Payload.Count : 0;
        }

        public static byte[] ToCloseStatusBytes(this WebSocketCloseStatus? closeStatus) {
            // Value throws on a null status. The reverse gives network order, so 1000 (0x03E8)
            // yields 0x03, 0xE8.
            var bytes = BitConverter.GetBytes((Int16)closeStatus.Value);
            if (BitConverter.IsLittleEndian)
                Array.Reverse(bytes);
            return bytes;
        }
    }
}
