namespace ZALVETIA.Common.AdvertisingAnalytics
{
    /// <summary>
    /// The ad-analytics service's settings: the app's key with it and the service's name.
    /// </summary>
    public interface IAdvertisingAnalyticsPluginSettings
    {
        string AppKey { get; }

        string ProviderName { get; }
    }
}
