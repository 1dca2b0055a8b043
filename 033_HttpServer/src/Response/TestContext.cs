/*
 * Adapts a listener's IHttpContext to the ITestContext that handlers use. Replies pass from JSON
 * to string to bytes: SendAsJson serializes and sets Content-Type, SendAsString encodes as UTF-8
 * and compresses according to the request's Accept-Encoding while adding the chosen
 * Content-Encoding header, and SendByteArray stores the body and status and then flushes the
 * context. Reads of the command, query and body go straight to the request.
 */
using System.Collections.Generic;
using System.IO;
using HttpListener.Contract.Context;
using HttpListener.Contract.HttpCommands;
using HttpServer.Compression;
using HttpServer.Encoding;

namespace HttpServer.Response
{
    internal class TestContext : ITestContext
    {
        private readonly IHttpContext _context;
        private readonly IJsonConverter _converter;
        /// <summary>
        /// String bodies are always encoded as UTF-8.
        /// </summary>
        private readonly Utf8Encoder _encoder;

        public TestContext(IHttpContext context, IJsonConverter converter)
        {
            _context = context;
            _converter = converter;

            _encoder = new Utf8Encoder();
        }

        public HttpCommand HttpCommand => _context.Request.HttpCommand;

        public IReadOnlyDictionary<string, string> Query => _context.Request.Query;

        public void SendAsJson(object payload, int restCode)
        {
            var strJson = _converter.Serialize(payload);
            _context.Response.Headers.Add("Content-Type", "application/json");
            SendAsString(strJson, restCode);
        }

        public void SendByteArray(byte[] bytes, int restCode)
        {
            // Payload and status are assigned before Flush so that it sees both.
            _context.Response.Payload = bytes;
            _context.Response.RestCode = restCode;
            _context.Flush();
        }

        public void SendAsString(string payload, int restCode)
        {
            var utf8Bytes = _encoder.GetBytes(payload);
            // Compression is chosen on each call from the current request's headers.
            var compression = GetCompression(_context);
            var compressed = compression.Compress(utf8Bytes);
            // Adds Content-Encoding only for gzip or deflate, because NoCompression contributes no
            // headers.
            _context.Response.Headers.Add(compression.Headers);
            SendByteArray(compressed, restCode);
        }

        public string GetPayloadAsString()
        {
            return _context.Request.GetPayloadAsString();
        }

        public Stream GetPayloadAsStream()
        {
            return _context.Request.GetPayloadAsStream();
        }

        /// <summary>
        /// Matching is by substring: "gzip, deflate" yields gzip, "deflate" yields deflate, and
        /// "br" or a missing header yields no compression.
        /// </summary>
        private ICompression GetCompression(IHttpContext context)
        {
            if (context.Request.Headers.ContainsKey(HttpHeaders.HeaderKeys.AcceptEncoding))
            {
                var encoding = context.Request.Headers[HttpHeaders.HeaderKeys.AcceptEncoding];

                //Строка Accept-Encoding может содержать несколько алгоритмов через запятую, например "gzip, deflate"
                //Поэтому мы ищем подстроку а не делаем полное сравнение строк
                if (encoding.Contains(HttpHeaders.HeaderValues.Gzip))
                    return new GZipCompression();
                if (encoding.Contains(HttpHeaders.HeaderValues.Deflate))
                    return new DeflateCompression();

                //Не все клиенты с нами совместимы ))
                return new NoCompression();
            }

            //Если заголовок не найден то компрессия не допускается
            return new NoCompression();
        }
    }
}
