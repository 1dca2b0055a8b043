namespace WebSockets
{
    /// <summary>
    /// How the message client reacts to a WebSocketException; Unknown is the default.
    /// </summary>
    public enum WebSocketExceptionSeverity
    {
        Unknown,
        CanContinue,
        OperationFailed,
        MustDisconnect,
        MustClose,
        MustForceClose
    }
}
