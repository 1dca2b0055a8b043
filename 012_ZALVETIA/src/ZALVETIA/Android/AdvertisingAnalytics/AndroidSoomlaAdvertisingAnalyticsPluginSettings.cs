/*
 * Supplies Soomla analytics settings: a fixed provider name and an app key read from dynamic
 * config on first use and cached while non-null.
 */
using ZALVETIA.Common.AdvertisingAnalytics;
using Slots.Common.Config;

namespace ZALVETIA.Android.AdvertisingAnalytics
{
  public class AndroidSoomlaAdvertisingAnalyticsPluginSettings : IAdvertisingAnalyticsPluginSettings
  {
    public AndroidSoomlaAdvertisingAnalyticsPluginSettings(IDynamicConfig dynamicConfig)
    {
      _dynamicConfig = dynamicConfig;
    }
    
    public string AppKey => _appKey ?? (_appKey = _dynamicConfig.GetValue<string>("other:soomla_app_key"));
    
    private readonly IDynamicConfig _dynamicConfig;
    private string _appKey;
    
    public string ProviderName => "Soomla";
  }
}
