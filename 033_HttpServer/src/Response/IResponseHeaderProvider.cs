/*
 * Exposes a mutable set of response headers keyed by name.
 */
using System.Collections.Generic;

namespace HttpServer.Response
{
    public interface IResponseHeaderProvider
    {
        IDictionary<string, string> Headers { get; }
    }
}
