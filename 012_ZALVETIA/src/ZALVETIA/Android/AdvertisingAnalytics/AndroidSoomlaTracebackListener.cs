/*
 * Forwards Soomla ad displayed and closed callbacks as C# events raised through the dispatcher on
 * the game thread, each carrying the ad network and the ad type's name in an
 * AdvertisingAnalyticsInfo. A callback with no subscribers returns before anything is dispatched.
 */
using Com.Soomla.Traceback;
using Com.Soomla.Traceback.Advertising;
using System;
using Android.Runtime;
using Slots.Common;
using Slots.Common.Screen;
using ZALVETIA.Common.AdvertisingAnalytics;
using ZALVETIA.Common.AdvertisingAnalytics.Models;

namespace ZALVETIA.Android.AdvertisingAnalytics
{
  public class AndroidSoomlaTracebackListener : Java.Lang.Object, IAdListener, IAdvertisingAnalyticsTracebackListener
  {
    public AndroidSoomlaTracebackListener(IDispatcher dispatcher)
    {
      _dispatcher = dispatcher;
    }

    /// <summary>
    /// Used by the Android runtime to wrap an existing Java object; it sets no dispatcher.
    /// </summary>
    public AndroidSoomlaTracebackListener(IntPtr handle, JniHandleOwnership transfer) : base(handle, transfer)
    {
    }

    public event Action<AdvertisingAnalyticsInfo> AdDisplayedAndMonitored;
    public event Action<AdvertisingAnalyticsInfo> AdClosedAndMonitored;
    
    private readonly IDispatcher _dispatcher;

    public void AdClosed(string adNetwork, AdType adType)
    {
      if (AdClosedAndMonitored == null)
      {
        return;
      }

      // The type name is taken now, before dispatch, and a null type becomes "UNKNOWN_AD_TYPE".
      var adTypeName = adType?.ToString() ?? "UNKNOWN_AD_TYPE";
    
      _dispatcher.ToGameThreadAsync(() =>
      {
        // The event is read again when the action runs, so subscribers that left after the check
        // above are skipped.
        AdClosedAndMonitored?.Invoke(new AdvertisingAnalyticsInfo
        {
          AdNetwork = adNetwork,
          AdType = adTypeName
        });
      });
    }

    public void AdDisplayed(string adNetwork, AdType adType)
    {
      if (AdDisplayedAndMonitored == null)
      {
        return;
      }

      var adTypeName = adType?.ToString() ?? "UNKNOWN_AD_TYPE";
    
      _dispatcher.ToGameThreadAsync(() =>
      {
        AdDisplayedAndMonitored?.Invoke(new AdvertisingAnalyticsInfo
        {
          AdNetwork = adNetwork,
          AdType = adTypeName
        });
      });
    }
  }
}
