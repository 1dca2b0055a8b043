using Evtero.Graphics;
using Evtero.Threading;
using System;

namespace Evtero.Platform
{
    /// <summary>
    /// Game view lifecycle: frames, pause and resume, exit, and thread environments.
    /// </summary>
    public interface IGameView : IDisposable
    {
        #region Events
        event Action<DisplayMode> DisplayModeChange;

        event Action RenderFrame;

        event Action Paused;

        event Action Resumed;

        event Action Exited;
        #endregion

        #region Dispatchers
        /// <summary>
        /// Two separate environments, one for the game thread and one for loading.
        /// </summary>
        IThreadEnvironment GameThreadEnvironment { get; }
        
        IThreadEnvironment LoadingThreadEnvironment { get; }
        #endregion

        #region Operations
        void Run();

        /// <summary>
        /// Runs a single frame, unlike Run.
        /// </summary>
        void RunOneFrame();

        void Pause();

        void Resume();

        void Exit();
        #endregion

        #region Component
        /// <summary>
        /// Refresh rate divider of the IGameView.
        /// </summary>
        UInt32 RefreshRateDivider { get; set; }
        
        /// <summary>
        /// Screen orientations supported while the game is running.
        /// </summary>
        ScreenOrientation SupportedOrientation { set; }

        /// <summary>
        /// Setting the switch to keep screen-on while game is running.
        /// </summary>
        Boolean KeepScreenOn { set; }

        /// <summary>
        /// Setting fullscreen mode.
        /// </summary>
        Boolean Fullscreen { set; }

        /// <summary>
        /// FrameBuffer's color format.
        /// </summary>
        FrameBufferFormat FrameBufferFormat { get; }

        /// <summary>
        /// IGameView's current display mode.
        /// </summary>
        DisplayMode CurrentDisplayMode { get; }

        /// <summary>
        /// IGameView's render target view.
        /// </summary>
        RenderTarget2DView TargetView { get; }
        #endregion
    }
}
