/*
 * Holds SequencialRequests, a mutable static flag shared across the whole process.
 */
namespace Core.Http
{
    public static class HttpServiceMode
    {
        public static bool SequencialRequests;
    }
}
