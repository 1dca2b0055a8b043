/*
 * Contract that pulls header names with their value lists from a response message.
 */
using System.Collections.Generic;
using System.Net.Http;

namespace Core.Http
{
    public interface IHttpResponseHeadersProvider
    {
        IEnumerable<KeyValuePair<string, IEnumerable<string>>> GetHeaders(HttpResponseMessage message);
    }
}
