/*
 * Enumerates five hosting platform values for the automation test code.
 */
namespace BrivaRix.AutomationTests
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
