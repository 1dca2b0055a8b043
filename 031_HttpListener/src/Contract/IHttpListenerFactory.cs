namespace HttpListener.Contract
{
    /// <summary>
    /// Creates the listener a server uses for a host and port.
    /// </summary>
    public interface IHttpListenerFactory
    {
        IHttpListener CreateListener(string host, int port);
    }
}
