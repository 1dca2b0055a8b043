/*
 * Content response backed by a System.Net.Http HttpResponseMessage. The status code comes from the
 * message, each read hook calls the matching HttpContent reader, and disposal disposes the
 * message. Headers are passed in separately rather than taken from the message.
 */
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Telrania.Http.Request;

namespace Telrania.Http.Response
{
    public class MessageHandlerContentResponse : HttpContentResponse
    {
        private readonly HttpResponseMessage _message;

        /// <summary>
        /// A message with null Content makes the base readers return null without calling the hooks
        /// below.
        /// </summary>
        public override bool HasContent => _message.Content != null;

        public MessageHandlerContentResponse(HttpResponseMessage message, HttpRequest request,
            IDictionary<string, ICollection<string>> headers)
            : base((int)message.StatusCode, request, headers)
        {
            _message = message;
        }

        protected override Task<Stream> GetContentStreamInternalAsync()
        {
            return _message.Content.ReadAsStreamAsync();
        }

        protected override Task<byte[]> ReadContentAsBytesInternalAsync()
        {
            return _message.Content.ReadAsByteArrayAsync();
        }

        protected override Task<string> ReadContentAsStringInternalAsync()
        {
            return _message.Content.ReadAsStringAsync();
        }

        protected override void Dispose(bool disposing)
        {
            _message.Dispose();
        }
    }
}
