using Evtero;
using ZALVETIA.Common.Analytics.Log;

namespace ZALVETIA.Common.Analytics.Fps
{
    /// <summary>
    /// Writes the game's frames per second to the device's console each second, for the
    /// instrumentation that reads it there.
    /// </summary>
    public class FpsConsoleInstrumentationService
    {
        private const string Tag = "FPS";
        private readonly IDeviceConsoleLogger _logger;
        private readonly GameTimer _timer;
        private int _frames;

        public FpsConsoleInstrumentationService(Game game, IDeviceConsoleLogger logger)
        {
            _logger = logger;
            game.EndFramePulse.FramePulsate += _ => _frames++;
            _timer = new GameTimer(1000, GameTimer.TimerMode.Loop);
            _timer.Elapsed += OnSecondElapsed;
            _timer.Start();
        }

        private void OnSecondElapsed()
        {
            _logger.Info(Tag, _frames.ToString());
            _frames = 0;
        }
    }
}
