/*
 * Supplies Android device details backed by the GPService singleton: the constructor initializes
 * that service with the activity's application context, and the advertising id and
 * limited-tracking flag are then read from it. The client types and platform name are fixed
 * values.
 */
using Android.App;
using Evtero.Device;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
  public class AndroidGoogleDeviceInfo : AndroidDeviceInfoBase
  {
    private GPService _gpService;
    public AndroidGoogleDeviceInfo(Activity activity, Evtero.Device.IDeviceInfo deviceInfo) : base(activity, deviceInfo)
    {
      // GPService must be initialized here, before GetAdvertisingId or IsLimitedTracking read from
      // it.
      _gpService = GPService.Instance;
      _gpService.Initialize(activity.ApplicationContext);
    }

    public override ClientType StandaloneClientType => ClientType.S2S_GP;
    public override ClientType SocialNetworkClientType => ClientType.S2S_GP_FB;
    public override ClientType ElleZoClientType => ClientType.NPS_GP;
    public override string GetAdvertisingId()
    {
      return _gpService.AdvertisingId;
    }

    public override bool IsLimitedTracking()
    {
      return _gpService.IsLimitAdTrackingEnabled();
    }

    public override string PlatformName => "Android";
  }

}
