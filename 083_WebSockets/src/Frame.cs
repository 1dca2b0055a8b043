using System;

namespace WebSockets
{
    /// <summary>
    /// One RFC 6455 frame: the header bits, the length fields as they stand on the wire, the masking
    /// key and the payload.
    /// </summary>
    public sealed class Frame
    {
        public bool Fin { get; set; }
        public bool Rsv1 { get; set; }
        public bool Rsv2 { get; set; }
        public bool Rsv3 { get; set; }
        public FrameOpCode OpCode { get; set; }
        public bool Masked { get; set; }

        /// <summary>
        /// The 7-bit length field: the length itself up to 125, 126 for a 16-bit length, 127 for a
        /// 64-bit length.
        /// </summary>
        public byte PayloadLength { get; set; }
        public ushort PayloadLengthExtendedShort { get; set; }
        public long PayloadLengthExtendedLong { get; set; }

        /// <summary>
        /// The four key bytes in wire order, as BitConverter lays out this value in memory.
        /// </summary>
        public int MaskingKey { get; set; }
        public ArraySegment<byte> Payload { get; set; }
        public WebSocketCloseStatus? CloseStatus { get; set; }

        public bool HasPayload => Payload.Array != null;

        public bool IsControlFrame => OpCode.IsControlOpCode();

        public Frame Clone(bool clonePayload)
        {
            var clone = (Frame) MemberwiseClone();
            if (clonePayload && HasPayload)
                clone.Payload = new ArraySegment<byte>(CopyPayload());
            return clone;
        }

        /// <summary>
        /// Masks a copy of the payload, so the caller's buffer keeps its plain bytes.
        /// </summary>
        public void MaskIfNotMasked()
        {
            if (Masked)
                return;
            Payload = new ArraySegment<byte>(ApplyMask(CopyPayload()));
            Masked = true;
        }

        public void UnmaskIfMasked()
        {
            if (!Masked)
                return;
            ApplyMask(Payload.Array, Payload.Offset, Payload.Count);
            Masked = false;
        }

        public override string ToString()
        {
            return $"[Frame: {OpCode.ToOpCodeName()}, Fin: {Fin}, Masked: {Masked}, Length: {this.GetRealPayloadLength()}]";
        }

        private byte[] CopyPayload()
        {
            var bytes = new byte[HasPayload ? Payload.Count : 0];
            if (bytes.Length > 0)
                Array.Copy(Payload.Array, Payload.Offset, bytes, 0, bytes.Length);
            return bytes;
        }

        private byte[] ApplyMask(byte[] bytes)
        {
            ApplyMask(bytes, 0, bytes.Length);
            return bytes;
        }

        private void ApplyMask(byte[] bytes, int offset, int count)
        {
            if (bytes == null)
                return;
            var key = BitConverter.GetBytes(MaskingKey);
            for (var i = 0; i < count; i++)
                bytes[offset + i] ^= key[i & 3];
        }
    }
}
