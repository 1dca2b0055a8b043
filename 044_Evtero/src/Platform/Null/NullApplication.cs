/*
 * Runs a game on a fresh NullPlatform and tears both down when the game's Run returns or throws.
 */
using Evtero.Device;
using Evtero.Dev;

namespace Evtero.Platform.Null {
    public class NullApplication : Disposable {
        private readonly NullPlatformOptions _options;
        private NullPlatform _platform;
        private Game _game;

        public NullApplication(NullPlatformOptions options) {
            if (Log.Handler == null) {
                Log.Handler = new DefaultLogHandler(new ConsoleLogOutput());
            }
            _options = options;
        }

        public void Run(GameCreator gameCreator) {
            _platform = new NullPlatform(_options);
            // Reset so that a failing creator doesn't lead the finally block to dispose the
            // previous run's game.
            _game = null;
            try {
                _game = gameCreator.Invoke(_platform);
                _game.Run();
            } finally {
                _game?.Dispose();
                _platform.Dispose();
            }
        }

        protected override void Dispose(bool disposing) {
            // Stops the loop through the game view's Exit; the cast holds because NullPlatform's
            // GameView is always a NullGameView.
            if (!disposing || _platform == null) {
                return;
            }
            ((NullGameView)_platform.GameView).Exit();
        }
    }
}
