/*
 * Drives a headless frame loop. Each pass drains the work posted to the game's synchronization
 * context, raises BeginFrame, RenderFrame and EndFrame unless paused, then sleeps. Run blocks
 * until Exit or Dispose clears the running flag. Pause, Resume and Exit raise their events through
 * the game thread environment, which also serves as the loading environment. Display settings are
 * accepted and ignored, and DisplayModeChange is never raised.
 */
using System;
using Evtero.Graphics;
using Evtero.Graphics.NullGraphics;
using Evtero.Threading;

namespace Evtero.Platform.Null {
    internal class NullGameView : INullGameView, IDisposable {
        private readonly IThreadEnvironment _gameThreadEnvironment;
        private readonly ThreadSyncContext _syncContext;
        private readonly FrameBufferFormat _format;
        private readonly RenderTarget2DView _target2DView;
        private bool _paused;
        private bool _running;

        public NullGameView(ThreadSyncContext context, int width, int height) {
            _syncContext = context;
            _gameThreadEnvironment = new GameThreadEnvironment();
            _format = new FrameBufferFormat(24, 8);
            _target2DView = new RenderTarget2DView(width, height);
            RefreshRateDivider = 1;
        }

        public ScreenOrientation SupportedOrientation { set {; } }

        public void Dispose() => _running = false;

        public event Action<DisplayMode> DisplayModeChange;

        public event Action<RenderTarget2DView> BeginFrame;

        public event Action RenderFrame;

        public event Action Paused;

        public event Action Resumed;

        public event Action Exited;

        public event Action EndFrame;

        public void Run() {
            _running = true;
            while (_running) {
                // Posted work keeps being processed while paused; only the frame events stop.
                _syncContext.Process();
                RunOneFrame();
                // Integer milliseconds: divider 1 gives 1000 / 60 = 16 ms, divider 2 gives 2000 /
                // 60 = 33 ms, and 0 only yields the thread.
                System.Threading.Thread.Sleep(((int)(1000 * RefreshRateDivider)) / 60);
            }
        }

        public void RunOneFrame() {
            if (_paused) {
                return;
            }
            BeginFrame?.Invoke(_target2DView);
            RenderFrame?.Invoke();
            EndFrame?.Invoke();
        }

        public void Exit() {
            _gameThreadEnvironment.Marshal(Exited);
            _running = false;
        }

        public void Pause() {
            // The event is marshalled before the flag is set, while Resume clears the flag before
            // marshalling.
            _gameThreadEnvironment.Marshal(Paused);
            _paused = true;
        }

        public void Resume() {
            _paused = false;
            _gameThreadEnvironment.Marshal(Resumed);
        }

        public uint RefreshRateDivider { get; set; }

        public bool KeepScreenOn { set {; } }

        public bool Fullscreen { set {; } }

        public FrameBufferFormat FrameBufferFormat => _format;

        /// <summary>
        /// Built anew on every read from the render target's size, with no orientation.
        /// </summary>
        public DisplayMode CurrentDisplayMode => new(_target2DView.Width, _target2DView.Height, ScreenOrientation.Unsupported);

        public RenderTarget2DView TargetView => _target2DView;

        public IThreadEnvironment GameThreadEnvironment => _gameThreadEnvironment;

        public IThreadEnvironment LoadingThreadEnvironment => _gameThreadEnvironment;
    }
}
