/*
 * Enumerates six HTTP request methods, from Get through Options.
 */
namespace Telrania.Http.Request
{
    public enum HttpMethod
    {
        Get,
        Post,
        Put,
        Delete,
        Patch,
        Options
    }
}
