/*
 * Content-type strings for URL-encoded form bodies and for JSON bodies.
 */
namespace Core.Http
{
    public static class MediaTypes
    {
        public const string XWwwFormUrlencoded = "application/x-www-form-urlencoded";
        public const string Json = "application/json";
    }
}
