/*
 * Header names used to choose compression and to label content type and encoding.
 */
using System;
using System.Text;

namespace HttpServer.HttpHeaders
{
    class HeaderKeys
    {
        public const string AcceptEncoding = "Accept-Encoding";
        public const string ContentType = "Content-Type";
        public const string ContentEncoding = "Content-Encoding";
    }
}
