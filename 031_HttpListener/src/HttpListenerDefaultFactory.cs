/*
 * Creates an HttpListenerAdapter for the given host and port.
 */
using HttpListener.Contract;

namespace HttpListener
{
    public class HttpListenerDefaultFactory : IHttpListenerFactory
    {
        public IHttpListener CreateListener(string host, int port)
        {
            return new HttpListenerAdapter(host, port);
        }
    }
}
