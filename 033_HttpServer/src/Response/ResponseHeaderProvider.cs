/*
 * Holds the header dictionary it is given without copying it, so later changes made by the caller
 * stay visible.
 */
using System.Collections.Generic;

namespace HttpServer.Response
{
    public class ResponseHeaderProvider : IResponseHeaderProvider
    {
        public ResponseHeaderProvider(IDictionary<string, string> headers)
        {
            Headers = headers;
        }

        public IDictionary<string, string> Headers { get; }
    }
}
