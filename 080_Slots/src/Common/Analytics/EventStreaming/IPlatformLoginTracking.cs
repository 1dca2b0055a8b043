using Slots.Common.Authentication.Model;

namespace Slots.Common.Analytics.EventStreaming
{
    /// <summary>
    /// Reports a step of the sign-in with the platform's own details.
    /// </summary>
    public interface IPlatformLoginTracking
    {
        void LoginTracking(AuthenticationState state, string funnelId, string linkType, string url);
    }
}
