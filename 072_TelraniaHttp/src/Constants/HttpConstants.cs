/*
 * Groups string constants for HTTP header names, Cache-Control directives, content-coding tokens
 * and media types, plus the SDK name and version strings. Each set sits in its own static class,
 * so callers write values like Headers.ContentType instead of repeating the literals.
 */
namespace Telrania.Http.Constants
{
    public static class CacheControls
    {
        public const string NoCache = "no-cache";
        public const string NoStore = "no-store";
    }

    public static class Encodings
    {
        /// <summary>
        /// Identity, gzip and deflate are the standard content-coding tokens used in
        /// Accept-Encoding and Content-Encoding values; identity means the body is not transformed.
        /// </summary>
        public const string Identity = "identity";
        public const string GZip = "gzip";
        public const string Deflate = "deflate";
    }

    public static class Headers
    {
        public const string CacheControl = "Cache-Control";
        public const string UserAgent = "User-Agent";
        public const string AcceptEncoding = "Accept-Encoding";
        public const string ContentEncoding = "Content-Encoding";
        public const string ContentType = "Content-Type";
        public const string ContentMd5 = "Content-MD5";
        public const string Accept = "Accept";
    }

    public static class MediaTypes
    {
        public const string FormUrlEncoded = "application/x-www-form-urlencoded";
        public const string Json = "application/json";
        public const string Xml = "application/xml";
        public const string Text = "text/plain";
    }

    public static class SdkName
    {
        public const string Value = "Telrania.Http";
    }

    /// <summary>
    /// Code inside this namespace that writes Version unqualified gets this class ahead of any
    /// System.Version brought in by a using directive.
    /// </summary>
    public static class Version
    {
        public const string Value = "2.1.0";
    }
}
