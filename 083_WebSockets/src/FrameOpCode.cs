namespace WebSockets
{
    /// <summary>
    /// RFC 6455 opcodes; the control opcodes all have bit 3 set.
    /// </summary>
    public enum FrameOpCode : byte
    {
        Continuation = 0x0,
        Text = 0x1,
        Binary = 0x2,
        ControlFrameBit = 0x8,
        Close = 0x8,
        ConnectionClose = 0x8,
        Ping = 0x9,
        Pong = 0xA
    }
}
