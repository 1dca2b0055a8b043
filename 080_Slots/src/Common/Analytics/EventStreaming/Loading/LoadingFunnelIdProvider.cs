using System;

namespace Slots.Common.Analytics.EventStreaming.Loading
{
    /// <summary>
    /// The id of this run's loading, that ties its loading events (and a crash during it) together.
    /// </summary>
    public static class LoadingFunnelIdProvider
    {
        private static readonly string LoadingFunnelId = Guid.NewGuid().ToString();

        public static string GetLoadingFunnelId() => LoadingFunnelId;
    }
}
