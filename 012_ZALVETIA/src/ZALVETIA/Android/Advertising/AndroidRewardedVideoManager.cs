/*
 * Runs rewarded videos through the IronSource SDK on Android by filling the base manager's hooks
 * with direct SDK calls. The constructor subscribes to the game's pause and resume events and
 * configures the SDK at once, so the SDK is set up as soon as the manager is built. Dispose
 * removes those two subscriptions.
 */
using ZALVETIA.Common.Advertising.Abstract;
using ZALVETIA.Common.Stages;
using Slots.Common;
using System.Collections.Generic;
using Com.Ironsource.Mediationsdk;
using Com.Ironsource.Mediationsdk.Integration;
using Com.Ironsource.Mediationsdk.Config;
using Com.Ironsource.Mediationsdk.Sdk;
using Com.Ironsource.Mediationsdk.Utils;
using Android.App;
using Evtero;
using Slots.Common.Messaging;

namespace ZALVETIA.Android.Advertising
{
  public class AndroidRewardedVideoManager : RewardedVideoManager
  {
    private readonly Activity _activity;
    private readonly IRewardedVideoPluginSettings _settings;
    private readonly Game _game;
    
    /// <summary>
    /// Asked of the SDK on every read; nothing is cached here.
    /// </summary>
    protected override bool IsRewardedVideoAvailable => IronSource.IsRewardedVideoAvailable;
    
    public AndroidRewardedVideoManager(Activity activity, IIronSourceVideoListener videoListener, GameSession gameSession,
      IRewardedVideoPluginSettings settings, Game game, IStageManager stageManager, ILantavexMessagingService messagingService)
      : base(videoListener, gameSession, stageManager, messagingService)
    {
      _activity = activity;
      _settings = settings;
      _game = game;
      // Game pause and resume are passed on to the SDK together with the activity.
      game.Paused += OnPause;
      game.Resumed += OnResume;
      // Runs after the fields are set, since configuration reads _settings and _activity.
      ConfigureIronSource();
    }

    protected override void ShowIronSourceRewardedVideo(string placementName)
    {
      IronSource.ShowRewardedVideo(placementName);
    }

    protected override bool IsRewardedVideoPlacementCapped(string placementName)
    {
      return IronSource.IsRewardedVideoPlacementCapped(placementName);
    }

    protected override void SetAdditionalParams(Dictionary<string, string> additionalParams)
    {
      // Clearing first means only the parameters in this call stay in place, not ones from an
      // earlier call.
      IronSource.ClearRewardedVideoServerParameters();
      IronSource.SetRewardedVideoServerParameters(additionalParams);
    }

    private void ConfigureIronSource()
    {
      // Plugin type and versions are handed to the SDK config before Init.
      ConfigFile.GetConfigFile().SetPluginData(_settings.PluginType, IronSourceUtils.SDKVersion, _settings.PluginVersion);
      // The listener is set before Init; the "as" cast yields null unless the listener also
      // implements IRewardedVideoListener, which AndroidIronSourceVideoListener does.
      IronSource.SetRewardedVideoListener(VideoListener as IRewardedVideoListener);
      // Only the rewarded video ad unit is initialized.
      IronSource.Init(_activity, _settings.AppId, IronSource.AD_UNIT.RewardedVideo);
      IronSource.ShouldTrackNetworkState(_activity, true);
      IntegrationHelper.ValidateIntegration(_activity);
    }

    private void OnResume()
    {
      IronSource.OnResume(_activity);
    }

    private void OnPause()
    {
      IronSource.OnPause(_activity);
    }

    public override void Dispose()
    {
      _game.Paused -= OnPause;
      _game.Resumed -= OnResume;
    }
  }
}
