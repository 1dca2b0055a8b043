/*
 * Header values naming gzip, deflate and the JSON media type.
 */
namespace HttpServer.HttpHeaders
{
    class HeaderValues
    {
        public const string Gzip = "gzip";
        public const string Deflate = "deflate";
        public const string ApplicationJson = "application/json";
    }
}
