/*
 * Exception raised when no localhost address is known for a hosting platform; its message names
 * that platform.
 */
using HttpServer.Exceptions;

namespace HttpServer.AutomationApi.Exceptions
{
    public class LocalHostIsNotDefinedException : HttpServerException
    {
        public LocalHostIsNotDefinedException(HostingPlatform platform) 
            : base($"Could not define localhost address for {platform}")
        {
        }
    }
}
