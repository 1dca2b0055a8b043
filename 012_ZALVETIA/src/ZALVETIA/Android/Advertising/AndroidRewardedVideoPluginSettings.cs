/*
 * Supplies IronSource plugin settings: an app id read from dynamic config and cached, a fixed
 * plugin type, and a version taken from the informational version attribute of the assembly that
 * defines Java.Lang.Object.
 */
using Slots.Common.Config;
using System;
using System.Reflection;
using ZALVETIA.Common.Advertising.Abstract;
using XLog;

namespace ZALVETIA.Android.Advertising
{
  public class AndroidRewardedVideoPluginSettings : IRewardedVideoPluginSettings
  {
    /// <summary>
    /// Cached after the first non-null read; a null result is fetched again on the next access.
    /// </summary>
    public string AppId => _appId ?? (_appId = _dynamicConfig.GetValue<string>("other:lorvodor_app_id"));

    public string PluginVersion
    {
      get
      {
        try
        {
          var assembly = typeof(Java.Lang.Object).Assembly;
          var infoAttrs = (AssemblyInformationalVersionAttribute[])assembly.GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), true);
          var version = infoAttrs[0].InformationalVersion;
          // Keeps the text before the first ';', so "1.2.3;x" gives "1.2.3".
          return version.Split(';')[0];
        }
        catch (Exception e)
        {
          // An empty attribute array throws at index 0 and ends here, so the version becomes an
          // empty string.
          Log.Error("Failed to get Xamarin version for IronSource", e);
          return string.Empty;
        }
      }
    }

    public string PluginType { get; } = "Xamarin";

    #region Private fields
    
    private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidRewardedVideoPluginSettings));
    
    private readonly IDynamicConfig _dynamicConfig;
    private string _appId;

    #endregion

    public AndroidRewardedVideoPluginSettings(IDynamicConfig dynamicConfig)
    {
      _dynamicConfig = dynamicConfig;
    }
  }
}
