/*
 * Adds no behavior of its own; requests go straight to the inner handler.
 */
using System.Net.Http;

namespace Core.Http.Dev
{
    public class NullDelegatingHandler : DelegatingHandler
    {
        public NullDelegatingHandler(HttpMessageHandler innerHandler) : base(innerHandler)
        {
        }
    }
}
