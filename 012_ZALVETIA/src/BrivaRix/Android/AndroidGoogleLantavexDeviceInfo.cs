using Android.App;
using Evtero.Platform;
using Slots.Common.DeviceInfo;

namespace BrivaRix.Android
{
  /// <summary>
  /// The device as the game and its services see it in the Google Play edition.
  /// </summary>
  public class AndroidGoogleLantavexDeviceInfo : AndroidLantavexDeviceInfoBase
  {
    public AndroidGoogleLantavexDeviceInfo(Activity activity, IPlatform platform) : base(activity, platform)
    {
    }

    public override string PlatformName => "Android";
    public override string MarketType => "google";
    public override ClientType StandaloneClientType => ClientType.S2S_GP;
    public override ClientType SocialNetworkClientType => ClientType.S2S_GP_FB;
    public override ClientType ElleZoClientType => ClientType.NPS_GP;
  }
}
