using Evtero;
using Slots.Common.DeviceInfo;
using ZALVETIA.Common.Analytics.Log;

namespace ZALVETIA.Common.Analytics.Fps
{
    /// <summary>
    /// Writes the game's frames per second to the device's console each second, for the
    /// instrumentation that reads it there, while the player's settings have it enabled
    /// (FpsConsoleInstrumentationEnabled, which a new intent's "enable-performance-monitoring=fps" sets:
    /// AndroidPerformanceMonitoringIntentHandler).
    /// </summary>
    public class FpsConsoleInstrumentationService
    {
        private const string Tag = "FPS";
        private const string SettingsKey = "FpsConsoleInstrumentationEnabled";
        private readonly IDeviceConsoleLogger _logger;
        private readonly IKeyValueStorage _settings;
        private readonly GameTimer _timer;
        private int _frames;

        public FpsConsoleInstrumentationService(Game game, IDeviceConsoleLogger logger, IKeyValueStorage settings)
        {
            _logger = logger;
            _settings = settings;
            game.EndFramePulse.FramePulsate += _ => _frames++;
            _timer = new GameTimer(1000, GameTimer.TimerMode.Loop);
            _timer.Elapsed += OnSecondElapsed;
            _timer.Start();
        }

        private void OnSecondElapsed()
        {
            if (_settings.Get(SettingsKey, false))
            {
                _logger.Info(Tag, _frames.ToString());
            }
            _frames = 0;
        }
    }
}
