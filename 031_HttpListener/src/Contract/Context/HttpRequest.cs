using System.Collections.Generic;
using System.IO;
using HttpListener.Contract.HttpCommands;

namespace HttpListener.Contract.Context
{
    /// <summary>
    /// A received request: its command, query, headers and body.
    /// </summary>
    public class HttpRequest
    {
        private readonly Stream _payload;
        private readonly long _contentLength;

        public HttpRequest(
            HttpCommand httpCommand,
            IReadOnlyDictionary<string, string> query,
            IReadOnlyDictionary<string, string> headers,
            Stream payload,
            long contentLength)
        {
            HttpCommand = httpCommand;
            Query = query;
            Headers = headers;
            _payload = payload;
            _contentLength = contentLength;
        }

        public HttpCommand HttpCommand { get; }
        public IReadOnlyDictionary<string, string> Query { get; }
        public IReadOnlyDictionary<string, string> Headers { get; }

        /// <summary>
        /// Reads the body as UTF-8 text; a request that declares no body gives an empty string.
        /// </summary>
        public string GetPayloadAsString()
        {
            if (_contentLength == 0)
                return string.Empty;

            using (var reader = new StreamReader(_payload, System.Text.Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public Stream GetPayloadAsStream()
        {
            return _payload;
        }
    }
}
