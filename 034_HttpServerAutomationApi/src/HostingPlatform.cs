/*
 * Hosting platforms; TestPluginServer binds all except Win32LocalHost to the wildcard host.
 */
namespace HttpServer.AutomationApi
{
    public enum HostingPlatform
    {
        Win32,
        UWP,
        Android,
        IOS,
        Win32LocalHost
    }
}
