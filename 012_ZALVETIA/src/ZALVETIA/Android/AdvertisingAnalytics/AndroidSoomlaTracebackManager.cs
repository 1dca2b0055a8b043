/*
 * Sets up Soomla Traceback when the game session reports its info, registering the shared listener
 * so ad events reach the base analytics manager. Every session info update calls ConfigureSoomla,
 * but only the first completed setup counts; _soomlaInstance marks it done. Dispose unsubscribes
 * before base disposal.
 */
using Com.Soomla.Traceback;
using Slots.Common;
using ZALVETIA.Common.AdvertisingAnalytics;
using Android.App;

namespace ZALVETIA.Android.AdvertisingAnalytics
{
  public class AndroidSoomlaTracebackManager : AdvertisingAnalyticsManager
  {
    public AndroidSoomlaTracebackManager(Activity activity, IGameSession gameSession, IAdvertisingAnalyticsPluginSettings pluginSettings,
      AndroidSoomlaTracebackListener tracebackListener) : base(gameSession, pluginSettings, tracebackListener)
    {
      _activity = activity;
      _gameSession = gameSession;
      _pluginSettings = pluginSettings;
      _tracebackListener = tracebackListener;
      _gameSession.SessionInfoUpdated += ConfigureSoomla;
    }

    private readonly IGameSession _gameSession;
    private readonly IAdvertisingAnalyticsPluginSettings _pluginSettings;
    private readonly AndroidSoomlaTracebackListener _tracebackListener;
    private readonly Activity _activity;

    private SoomlaTraceback _soomlaInstance;
    
    private void ConfigureSoomla()
    {
      if (_soomlaInstance != null)
      {
        return;
      }
      
      var config = new SoomlaConfig.Builder()
        .SetCollectAdvertisingId(false)
        .SetUserId(UserId)
        .Build();
      SoomlaTraceback.Instance.Initialize(_activity, _pluginSettings.AppKey, config);
      SoomlaTraceback.Instance.SetAdListener(_tracebackListener);
      // Stored last, so if Initialize throws the field stays null and the next session info update
      // tries again.
      _soomlaInstance = SoomlaTraceback.Instance;
    }

    public override void Dispose()
    {
      _gameSession.SessionInfoUpdated -= ConfigureSoomla;
      base.Dispose();
    }
  }
}
