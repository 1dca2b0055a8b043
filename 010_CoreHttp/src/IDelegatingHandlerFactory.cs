/*
 * Contract for wrapping an inner message handler in a DelegatingHandler.
 */
using System.Net.Http;

namespace Core.Http
{
    public interface IDelegatingHandlerFactory
    {
        DelegatingHandler Create(HttpMessageHandler innerHandler);
    }
}
