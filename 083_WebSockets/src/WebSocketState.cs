namespace WebSockets
{
    /// <summary>
    /// Values match the state constants of ClientWebSocket, which casts them directly.
    /// </summary>
    public enum WebSocketState
    {
        None = 0,
        Connecting = 1,
        Open = 2,
        Disconnecting = 3,
        Closed = 4,
        Failed = 5,
        Disposed = 6
    }
}
