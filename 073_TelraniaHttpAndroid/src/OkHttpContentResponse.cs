/*
 * Exposes an OkHttp response as the library's HttpContentResponse. The status code and an already
 * copied header dictionary go to the base class, and each body read is forwarded to the OkHttp
 * body when it is requested.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Telrania.Http.Request;
using Telrania.Http.Response;
using Square.OkHttp3;

namespace Telrania.Http.Android
{
    using Response = Square.OkHttp3.Response;

    public class OkHttpContentResponse : HttpContentResponse
    {
        private readonly Response _okResponse;

        public OkHttpContentResponse(Response okResponse, HttpRequest request,
            IDictionary<string, ICollection<string>> headers) : base(okResponse.Code(), request, headers)
        {
            _okResponse = okResponse;
        }

        public override bool HasContent => _okResponse.Body() != null;

        /// <summary>
        /// OkHttp response bodies are one-shot, so only the first of these reads consumes the
        /// content.
        /// </summary>
        protected override Task<Stream> GetContentStreamInternalAsync()
        {
            return Task.FromResult(_okResponse.Body().ByteStream());
        }

        protected override Task<string> ReadContentAsStringInternalAsync()
        {
            return _okResponse.Body().StringAsync();
        }

        protected override Task<byte[]> ReadContentAsBytesInternalAsync()
        {
            return _okResponse.Body().BytesAsync();
        }

        protected override void Dispose(bool disposing)
        {
            // Closing the response releases the connection held by its body before the managed
            // wrapper is disposed.
            _okResponse.Close();
            _okResponse.Dispose();
        }
    }
}
