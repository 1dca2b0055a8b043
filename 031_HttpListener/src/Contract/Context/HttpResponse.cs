using System.Collections.Generic;

namespace HttpListener.Contract.Context
{
    /// <summary>
    /// The response being built: headers, status code and body, sent when the context is flushed.
    /// </summary>
    public class HttpResponse
    {
        public HttpResponse()
        {
            Headers = new Dictionary<string, string>();
            RestCode = 200;
            Payload = new byte[0];
        }

        public IDictionary<string, string> Headers { get; }
        public int RestCode { get; set; }
        public byte[] Payload { get; set; }
    }
}
