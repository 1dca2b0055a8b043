/*
 * Runs the game's OpenGL ES rendering on Android, with one object acting as the GL surface view
 * and its own renderer, and turns Android lifecycle, window and key input into engine events. The
 * constructor sets up the window, fixes the surface to the screen size, installs an EGL config
 * chooser and context factory, and then registers itself as renderer. From then on the GL thread
 * calls OnSurfaceCreated, OnSurfaceChanged and OnDrawFrame, which bind the game thread environment
 * and raise ContextReady, DisplayModeChange and the per-frame BeginFrame, RenderFrame and
 * SwappingBuffers events. Work that crosses threads goes through three environments: the main UI
 * thread, the game (GL) thread, and a loading thread that gets the factory's secondary EGL
 * context. _currentMode is the shared display state, updated by configuration changes, surface
 * changes and window insets.
 */
using System;
using OpenTK.Graphics.ES20;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Opengl;
using Javax.Microedition.Khronos.Egl;
using Javax.Microedition.Khronos.Opengles;
using Evtero.Threading;
using Evtero.Events;
using Evtero.Graphics;
using Evtero.Platform.Android.Input;
using Evtero.Internal;
using Evtero.Internal.OpenGL;
using Evtero.Input;
using Java.Lang;
using KeyEvent = Evtero.Events.KeyEvent;

namespace Evtero.Platform.Android
{
    /// <summary>
    /// Implements both the Android listeners for system UI visibility and for window insets, so
    /// fullscreen can be restored on API levels before and after 30.
    /// </summary>
    public sealed class AndroidView : GLSurfaceView, GLSurfaceView.IRenderer, IOpenGlGameView, IGameView, View.IOnSystemUiVisibilityChangeListener, View.IOnApplyWindowInsetsListener
    {
        /// <summary>
        /// UI thread environment, used for the window and activity calls that Android requires on
        /// the main thread.
        /// </summary>
        private readonly IThreadEnvironment _mainThreadEnvironment;
        /// <summary>
        /// Bound to the GL thread in OnSurfaceCreated. RunOnRenderThread and DisposeInRenderThread
        /// compare its ManagedThreadId with the current thread to decide whether to run inline.
        /// </summary>
        private readonly IThreadEnvironment _gameThreadEnvironment;
        /// <summary>
        /// Started on every surface creation. Stopped when the secondary context is destroyed or
        /// the view is disposed.
        /// </summary>
        private readonly BackgroundWorker _backgroundWorker;
        /// <summary>
        /// Sync context installed on the GL thread. Work posted to it is drained at the start of
        /// every OnDrawFrame.
        /// </summary>
        private readonly ThreadSyncContext _glViewContext;
        private readonly Activity _activity;
        private readonly EglContextFactory _contextFactory;
        private readonly FrameBufferFormat _format;
        /// <summary>
        /// When true, Pause and Exit await onto the game environment and Resume queues without
        /// blocking. When false, all three block through RunOnRenderThread.
        /// </summary>
        private readonly bool _processPauseResumeAsynchronously;
        /// <summary>
        /// When true, render-thread work goes through the game environment's marshal instead of
        /// GLSurfaceView's event queue.
        /// </summary>
        private readonly bool _avoidSystemMarshal;

        /// <summary>
        /// Makes InvokeContextReady skip startup frames only on the first surface creation.
        /// </summary>
        private bool _firstRun = true;

        /// <summary>
        /// Not readonly because the secondary context callback replaces it with the game
        /// environment when making that context current fails.
        /// </summary>
        private IThreadEnvironment _loadingThreadEnvironment;
        private OpenGlRenderTargetView _frameBufferView;
        private DisplayMode _currentMode;
        private uint _rateDivider;
        /// <summary>
        /// Number of game-environment hops InvokeContextReady awaits before the first ContextReady.
        /// </summary>
        private int _skipStartupFrames;
        private bool _fullscreen;
        /// <summary>
        /// Set at the start of Dispose. After that, QueueEvent drops any work it is given.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Read by OnCreateInputConnection; while it is null, no IME connection is offered.
        /// </summary>
        public InputConnection InputConnection;

        public event Action ContextReady;
        public event Action ContextLost;
        public event Action<DisplayMode> DisplayModeChange;
        public event Action<OpenGlRenderTargetView> BeginFrame;
        public event Action RenderFrame;
        public event Action Paused;
        public event Action Resumed;
        public event Action Exited;
        public event Action SwappingBuffers;
        public event Action<KeyEvent> KeyDown;
        public event Action<KeyEvent> KeyUp;
        public event Action<KeyEvent> KeyPreIme;

        /// <summary>
        /// Order matters here: GLSurfaceView only accepts the config chooser and context factory
        /// before SetRenderer, which is therefore the last call. The window feature is requested
        /// before any content is set, as Android requires.
        /// </summary>
        public AndroidView(IThreadEnvironment mainThreadEnvironment, AndroidActivity activity, AndroidPlatformOptions platformOptions) : base(activity)
        {
            _processPauseResumeAsynchronously = platformOptions.ProcessPauseResumeAsynchronously;
            _avoidSystemMarshal = platformOptions.AvoidSystemMarshal;
            _glViewContext = new ThreadSyncContext(platformOptions.CreateNewSyncContextOnCopy);
            _mainThreadEnvironment = mainThreadEnvironment;
            _gameThreadEnvironment = new GameThreadEnvironment();
            // The loading environment is built on top of the game environment, which also serves
            // as its fallback in the secondary context callback.
            _loadingThreadEnvironment = new SecondGfxThreadEnvironment(_gameThreadEnvironment);
            _format = platformOptions.FrameBufferFormat;
            _skipStartupFrames = platformOptions.SkipStartupFrames;
            _backgroundWorker = new BackgroundWorker(_gameThreadEnvironment, _loadingThreadEnvironment, new AutoSetSynchronizationContext(platformOptions.CreateNewSyncContextOnCopy));
            _rateDivider = 1;
            _activity = activity;
            _activity.Window.RequestFeature(WindowFeatures.NoTitle);
            // Cutout layout modes exist only from API 28.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
            {
                SetLayoutCutoutMode(_activity.Window);
            }
            // From API 30 the insets listener drives system UI updates; older versions use the
            // system UI visibility listener instead. Both paths end in UpdateSystemUiVisibility.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                SetOnApplyWindowInsetsListener(this);
            }
            else
            {
                _activity.Window.DecorView.SetOnSystemUiVisibilityChangeListener(this);
            }

            Size size = GetScreenSize();

            _currentMode.Width = size.Width;
            _currentMode.Height = size.Height;

            // Fixes the surface buffer at the screen size, so GL renders at that resolution
            // whatever the layout gives the view.
            Holder.SetFixedSize(_currentMode.Width, _currentMode.Height);

            Focusable = true;
            FocusableInTouchMode = true;

            // Asks GLSurfaceView to keep the EGL context across OnPause, so GL resources can
            // survive a pause and resume.
            PreserveEGLContextOnPause = true;

            EglConfigChooser eglConfigChooser = new EglConfigChooser(_format);
            _contextFactory = new EglContextFactory(platformOptions.OpenGlEsVersion);
            // These handlers tie the background worker's lifetime to the factory's secondary
            // context.
            _contextFactory.SecondaryContextCreated += _contextFactory_SecondaryContextCreated;
            _contextFactory.SecondaryContextDestroyed += _contextFactory_SecondaryContextDestroyed;
            SetEGLContextFactory(_contextFactory);

            SetEGLConfigChooser(eglConfigChooser);

            SetRenderer(this);
        }

        /// <summary>
        /// ShortEdges lets the window extend into the cutout on the short edges. ApplyDisplayCutout
        /// then reports the safe insets.
        /// </summary>
        void SetLayoutCutoutMode(Window window)
        {
            window.Attributes.LayoutInDisplayCutoutMode = LayoutInDisplayCutoutMode.ShortEdges;
        }

        /// <summary>
        /// The setter only marshals to the main thread. There it checks that the view's and the
        /// context's Java handles are still live before casting the context to Activity.
        /// </summary>
        public ScreenOrientation SupportedOrientation
        {
            set
            {
                _mainThreadEnvironment.MarshalAsync(orientation =>
                {
                    if (this.Handle != IntPtr.Zero && Context.Handle != IntPtr.Zero)
                    {
                        ((Activity)Context).RequestedOrientation = ConvertOrientation(orientation);
                    }
                }, value);
            }
        }

        /// <summary>
        /// Any value not listed returns -1, Android's unspecified orientation, which leaves the
        /// choice to the system.
        /// </summary>
        private static global::Android.Content.PM.ScreenOrientation ConvertOrientation(ScreenOrientation orientation)
        {
            var androidOrientation = (global::Android.Content.PM.ScreenOrientation)(-1);

            switch(orientation)
            {
                case ScreenOrientation.LandscapeLeft:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.Landscape;
                    break;
                case ScreenOrientation.LandscapeRight:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.ReverseLandscape;
                    break;
                case ScreenOrientation.LandscapeSensor:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.SensorLandscape;
                    break;
                case ScreenOrientation.PortraitUp:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.Portrait;
                    break;
                case ScreenOrientation.PortraitDown:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.ReversePortrait;
                    break;
                case ScreenOrientation.PortraitSensor:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.SensorPortrait;
                    break;
                case ScreenOrientation.All:
                    androidOrientation = global::Android.Content.PM.ScreenOrientation.Sensor;
                    break;
            }

            return androidOrientation;
        }

        /// <summary>
        /// Runs when the factory tears down the secondary context. It stops the worker first, then
        /// raises ContextLost.
        /// </summary>
        void _contextFactory_SecondaryContextDestroyed()
        {
            _backgroundWorker.Stop();

            if (ContextLost != null)
            {
                ContextLost();
            }
        }

        /// <summary>
        /// The context is not made current here. The callback is stored and runs when the worker's
        /// thread starts, so the context becomes current on the loading thread. If that fails,
        /// LoadingThreadEnvironment returns the game environment from then on.
        /// </summary>
        void _contextFactory_SecondaryContextCreated(IEGL10 egl, EGLDisplay display, EGLContext context, EGLSurface surface)
        {
            _backgroundWorker.ThreadStartedCallback = () =>
            {
                var success = egl.EglMakeCurrent(display, surface, surface, context);

                if (!success)
                {
                    _loadingThreadEnvironment = _gameThreadEnvironment;
                    return;
                }
            };
        }

        /// <summary>
        /// ImmersiveSticky appears in both branches, but HideNavigation is added only on KitKat and
        /// later.
        /// </summary>
        private SystemUiFlags FullscreenFlags
        {
            get
            {
                return Build.VERSION.SdkInt >= BuildVersionCodes.Kitkat
                    ? SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.HideNavigation | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky
                    : SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen | SystemUiFlags.Fullscreen | SystemUiFlags.ImmersiveSticky;
            }
        }

        /// <summary>
        /// Keeps the layout flags, so content stays laid out behind the bars and only the bars'
        /// visibility changes.
        /// </summary>
        private SystemUiFlags NotFullscreenFlags
        {
            get { return SystemUiFlags.LayoutStable | SystemUiFlags.LayoutHideNavigation | SystemUiFlags.LayoutFullscreen; }
        }

        /// <summary>
        /// On API 24 and later, multi-window mode uses GetSize, the area given to the app, rather
        /// than GetRealSize, the full display. Two device checks then shrink the result.
        /// </summary>
        public Size GetScreenSize()
        {
            global::Android.Graphics.Point outSize = new global::Android.Graphics.Point(0, 0);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                if (!_activity.IsInMultiWindowMode)
                    _activity.WindowManager.DefaultDisplay.GetRealSize(outSize);
                else
                    _activity.WindowManager.DefaultDisplay.GetSize(outSize);
            }
            else
            {
                _activity.WindowManager.DefaultDisplay.GetRealSize(outSize);
            }

            // Only these exact manufacturer and model pairs are adjusted; every other device gets
            // the raw size.
            if (Build.Manufacturer == "Amazon" && Build.Model == "Kindle Fire")
            {
                HandleOffset(outSize, 20);
            }

            if (Build.Manufacturer == "quavilor" && Build.Model == "SM-N915FY")
            {
                HandleOffset(outSize, 68);
            }

            return new Size(outSize.X, outSize.Y);
        }

        /// <summary>
        /// Mutates the point in place and shrinks the shorter side. For example, 1280x800 with
        /// offset 20 becomes 1280x780, and 800x1280 becomes 780x1280. A square size has its X
        /// reduced.
        /// </summary>
        private void HandleOffset(global::Android.Graphics.Point p, int offset)
        {
            if (p.X > p.Y)
            {
                p.Y -= offset;
                return;
            }

            p.X -= offset;
        }

        /// <summary>
        /// Queues a event/callback on the OpenGL Thread
        /// </summary>
        public override void QueueEvent(IRunnable r)
        {
            // Work queued after disposal is dropped silently.
            if (_disposed)
                return;

            if (_avoidSystemMarshal)
            {
                // Wraps the runnable, so it runs on whatever thread the game environment is bound
                // to.
                _gameThreadEnvironment.MarshalAsync(() => { r.Run(); });
            }
            else
            {
                base.QueueEvent(r);
            }
        }

        /// <summary>
        /// Re-reads the screen size and orientation, then refixes the surface and forces a new
        /// measure and layout. OnMeasure ignores the specs passed here, so the measured size comes
        /// from _currentMode.
        /// </summary>
        protected override void OnConfigurationChanged(Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);

            Size size = GetScreenSize();

            _currentMode.Width = size.Width;
            _currentMode.Height = size.Height;
            _currentMode.Orientation = GetOrientation();

            Holder.SetFixedSize(_currentMode.Width, _currentMode.Height);

            Measure(_currentMode.Width, _currentMode.Height);
            Layout(0, 0, _currentMode.Width, _currentMode.Height);
        }

        /// <summary>
        /// Selection start and end are both set to the cursor, so the IME starts with no text
        /// selected. Returns null when no InputConnection is set.
        /// </summary>
        public override IInputConnection OnCreateInputConnection(EditorInfo outAttrs)
        {
            if (InputConnection != null)
            {
                outAttrs.ImeOptions = InputConnection.GetImeFlags();
                outAttrs.InputType = InputConnection.GetAndroidInputType();
                outAttrs.InitialSelStart = InputConnection.CursorPosition;
                outAttrs.InitialSelEnd = InputConnection.CursorPosition;
            }

            return InputConnection;
        }

        private ScreenOrientation GetOrientation()
        {
            var androidOrientation = _activity.WindowManager.DefaultDisplay.Rotation;
            // A rotation not listed below leaves this zero value.
            var evteroOrientation = (ScreenOrientation)0;

            switch(androidOrientation)
            {
                // Rotation 90 maps to LandscapeLeft and 270 to LandscapeRight, the rotations that
                // ConvertOrientation's Landscape and ReverseLandscape give.
                case SurfaceOrientation.Rotation90:
                    evteroOrientation = ScreenOrientation.LandscapeLeft;
                    break;
                case SurfaceOrientation.Rotation0:
                    evteroOrientation = ScreenOrientation.PortraitUp;
                    break;
                case SurfaceOrientation.Rotation270:
                    evteroOrientation = ScreenOrientation.LandscapeRight;
                    break;
                case SurfaceOrientation.Rotation180:
                    evteroOrientation = ScreenOrientation.PortraitDown;
                    break;
            }

            return evteroOrientation;
        }

        /// <summary>
        /// Ignores the parent's measure specs and always reports the current mode's size.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            SetMeasuredDimension(_currentMode.Width, _currentMode.Height);
        }

        public override bool OnKeyDown([GeneratedEnum] Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            // The keyCode parameter is not used; the key is read from the event itself.
            KeyEvent keyEvent = new KeyEvent(Map(e.KeyCode), 0, GetStateFor(e.Action));

            KeyDown?.Invoke(keyEvent);

            // Returning false when no handler accepted the key lets Android apply its default
            // handling, for example to Back.
            return keyEvent.IsAccepted;
        }

        public override bool OnKeyUp([GeneratedEnum] Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            KeyEvent keyEvent = new KeyEvent(Map(e.KeyCode), 0, GetStateFor(e.Action));

            KeyUp?.Invoke(keyEvent);

            return keyEvent.IsAccepted;
        }

        public override bool OnKeyPreIme([GeneratedEnum] Keycode keyCode, global::Android.Views.KeyEvent e)
        {
            // Runs before the IME sees the key; accepting it here keeps the key from reaching the
            // IME.
            KeyEvent keyEvent = new KeyEvent(Map(e.KeyCode), 0, GetStateFor(e.Action));

            KeyPreIme?.Invoke(keyEvent);

            return keyEvent.IsAccepted;
        }

        public void Run(){ }

        /// <summary>
        /// Exit.
        /// </summary>
        public async void Exit()
        {
            if (_processPauseResumeAsynchronously)
            {
                await this; // on game env
                this.Exited?.Invoke();
            }
            else
            {
                // Blocks until the GL thread has run Exited, unless the caller is already on the
                // game thread.
                this.RunOnRenderThread(Exited);
                // Since we are on the UI context waiting for gl thread with the above  can not have concurrency deadlocks here.
            }

            await _mainThreadEnvironment; // on main env

            // Stops the GL thread before the activity finishes.
            OnPause();

            // Must be done from main thread.
            _activity.Finish();
        }

        /// <summary>
        /// Frames come only from the GL thread calling OnDrawFrame.
        /// </summary>
        public void RunOneFrame()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// AndroidView.Pause
        /// </summary>
        public async void Pause()
        {
            if (_processPauseResumeAsynchronously)
            {
                await this; // on game env
                this.Paused?.Invoke();
            }
            else
            {
                this.RunOnRenderThread(Paused);
            }

            await _mainThreadEnvironment;

            // PER LC Spec, this needs to be called on the UI (Main Thread)
            OnPause();
        }

        /// <summary>
        /// AndroidView.Resume
        /// </summary>
        public async void Resume()
        {
            await _mainThreadEnvironment;

            // PER LC Spec, this needs to be called on the UI (Main Thread)
            OnResume();
            
            if (_processPauseResumeAsynchronously)
            {
                RunOnRenderThreadAsync(Resumed);
            }
            else
            {
                // Called from the main thread, this blocks until the resumed GL thread has run
                // Resumed.
                RunOnRenderThread(Resumed);
            }
        }

        public uint RefreshRateDivider
        {
            get { return _rateDivider; }
            set { _rateDivider = value; }
        }

        public bool KeepScreenOn
        {
            set
            {
                // The value is captured, so each set applies its own value when the main thread
                // runs it.
                _mainThreadEnvironment.MarshalAsync(() =>
                {
                    if (value)
                    {
                        _activity.Window.AddFlags(WindowManagerFlags.KeepScreenOn);
                    }
                    else
                    {
                        _activity.Window.ClearFlags(WindowManagerFlags.KeepScreenOn);
                    }
                });
            }
        }

        public bool Fullscreen
        {
            get { return _fullscreen; }
            set
            {
                // The field is set at once, so the getter shows the new value before the main
                // thread applies it. The lambda reads the field, so two quick sets both apply the
                // latest value.
                _fullscreen = value;
                _mainThreadEnvironment.MarshalAsync(() =>
                {
                    if (_fullscreen)
                    {
                        _activity.Window.AddFlags(WindowManagerFlags.Fullscreen);
                    }
                    else
                    {
                        _activity.Window.ClearFlags(WindowManagerFlags.Fullscreen);
                    }

                    UpdateSystemUiVisibility();
                });
            }
        }

        public FrameBufferFormat FrameBufferFormat
        {
            get { return _format; }
        }

        public DisplayMode CurrentDisplayMode
        {
            get { return _currentMode; }
        }

        /// <summary>
        /// Null until the first OnSurfaceCreated.
        /// </summary>
        public RenderTarget2DView TargetView
        {
            get { return _frameBufferView; }
        }

        public int OpenGLContextClientVersion
        {
            get { return _contextFactory.Version; }
        }

        public void OnDrawFrame(IGL10 gl)
        {
            // Process any queue'd events from other threads using GLView's SynchronizationContext
            _glViewContext.Process();

            if (BeginFrame != null)
            {
                BeginFrame(_frameBufferView);
            }

            if (RenderFrame != null)
            {
                RenderFrame();
            }

            if (SwappingBuffers != null)
            {
                SwappingBuffers();
            }
        }

        public void OnSurfaceChanged(IGL10 gl, int width, int height)
        {
            // Queries the bound framebuffer on the GL thread and builds a new render target view
            // at the new size on every surface change.
            _frameBufferView = new OpenGlRenderTargetView(FrameBufferId, width, height);

            _currentMode.Width = width;
            _currentMode.Height = height;
            _currentMode.Orientation = GetOrientation();

            if (DisplayModeChange != null)
            {
                // Raised on the GL thread with the updated size and orientation.
                DisplayModeChange(_currentMode);
            }
        }

        public void OnSurfaceCreated(IGL10 gl, EGLConfig config)
        {
            // Starting the worker is what runs the callback from the secondary context handler, if
            // one has been stored.
            _backgroundWorker.Start();
            // Installing the sync context makes awaits on the GL thread resume through
            // _glViewContext, which OnDrawFrame drains.
            System.Threading.SynchronizationContext.SetSynchronizationContext(_glViewContext);
            _glViewContext.AssignThread();

            // From here on, the game environment is bound to this GL thread. This repeats on every
            // surface creation, including after an EGL context is recreated.
            _gameThreadEnvironment.AssignThread();

            // Uses the size set by the constructor or by a configuration change; OnSurfaceChanged
            // replaces this view with the real size.
            _frameBufferView = new OpenGlRenderTargetView(FrameBufferId, _currentMode.Width, _currentMode.Height);
            _currentMode.Orientation = GetOrientation();

            InvokeContextReady();
        }

        /// <summary>
        /// Async void, so OnSurfaceCreated does not wait for it to finish.
        /// </summary>
        async void InvokeContextReady()
        {
            // This method is being ran from the OpenGL thread; so we can go back into any env we want
            // and not be confused for the GLsurface's synccontext as the OpenGL thread is running the surface
            // create frame here:
            if (_firstRun)
            {
                _firstRun = false; // Just incase we recreate.
                                   // At this point you can have multiple surface create calls / EGLContext recreations
                                   // This all depends on your app implementation.
                for (int i = 0; i < _skipStartupFrames; i++)
                {
                    // Each iteration awaits a switch to the game environment. With
                    // _skipStartupFrames at 3, ContextReady follows three such awaits; with 0, it
                    // is raised straight away.
                    await Evtero.Threading.SwitchContext.To(_gameThreadEnvironment, true);
                }
            }

            // On later surface creations this is reached without any awaits.
            ContextReady?.Invoke();
        }

        /// <summary>
        /// Reads the currently bound framebuffer through glGetIntegerv, so it must run on the GL
        /// thread with a current context.
        /// </summary>
        private unsafe int FrameBufferId
        {
            get
            {
                int frameBuffer;
                GL.GetInteger(GetPName.FramebufferBinding, &frameBuffer);

                return frameBuffer;
            }
        }

        public IThreadEnvironment MainThreadEnvironment
        {
            get { return _mainThreadEnvironment; }
        }

        public IThreadEnvironment GameThreadEnvironment
        {
            get { return _gameThreadEnvironment; }
        }

        public IThreadEnvironment LoadingThreadEnvironment
        {
            get { return _loadingThreadEnvironment; }
        }

        protected override void Dispose(bool disposing)
        {
            // Set first, so QueueEvent drops work even while teardown is in progress.
            _disposed = true;
            if (disposing)
            {
                // The worker is stopped before the view is removed from its parent. Parent may be
                // null, which the null-conditional handles.
                _backgroundWorker.Stop();
                ((ViewGroup)Parent)?.RemoveView(this);
                _backgroundWorker.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Run action on render thread.
        /// </summary>
        /// <remarks>
        /// In the case that we are the render thread, execute immediately!
        /// </remarks>
        public void RunOnRenderThread(Action action)
        {
            // A null action does nothing.
            if (action == null)
            {
                return;
            }

            if(!_avoidSystemMarshal)
            {
                if (System.Environment.CurrentManagedThreadId == _gameThreadEnvironment.ManagedThreadId)
                {
                    action();
                }
                else
                {
                    // Runs inline on the game thread. From any other thread it queues a runnable
                    // and blocks until that runnable finishes; the runnable is disposed once the
                    // wait ends.
                    using(var runnable = new ActionRunnable(action)) // dispose when we are done running on the gl app thread
                    {
                        this.QueueEvent(runnable);
                        runnable.WaitOne(); // block the calling thread until we have done with this action.
                    }
                }
            }
            else
            {
                // With _avoidSystemMarshal, the game environment's synchronous Marshal is used
                // instead.
                _gameThreadEnvironment.Marshal(action);
            }
        }

        /// <summary>
        /// Runs the action asynchronously on the render thread.
        /// </summary>
        public void RunOnRenderThreadAsync(Action action)
        {
            if (action == null)
            {
                return;
            }

            // Never blocks the caller and never runs inline, even on the game thread.
            if(!_avoidSystemMarshal)
            {
                // no need to dispose this runnable after I use QueueEvent bc we aren't gna be blocking this thread.
                this.QueueEvent(action);
            }
            else
            {
                _gameThreadEnvironment.MarshalAsync(action);
            }
        }

        /// <summary>
        /// A null argument is ignored. The work is inline on the game thread; from any other
        /// thread, the caller blocks until the GL thread has disposed the object.
        /// </summary>
        public void DisposeInRenderThread(IDisposable disposable)
        {
            if (disposable != null)
            {
                if (System.Environment.CurrentManagedThreadId == _gameThreadEnvironment.ManagedThreadId)
                {
                    disposable.Dispose();
                }
                else
                {
                    using (var dispose = new DisposeRunnable(disposable))
                    {
                        this.QueueEvent(dispose);
                        dispose.WaitOne();
                    }
                }
            }
        }

        /// <summary>
        /// Multiple is treated as a key release. Any other action gives Unknown.
        /// </summary>
        public static KeyState GetStateFor(KeyEventActions action)
        {
            switch (action)
            {
                case KeyEventActions.Down:
                    return KeyState.Down;
                case KeyEventActions.Up:
                case KeyEventActions.Multiple:
                    return KeyState.Up;
                default:
                    return KeyState.Unknown;
            }
        }

        /// <summary>
        /// Back and Escape both map to Escape. Any key code not listed gives Unknown.
        /// </summary>
        public static Keys Map(Keycode keycode)
        {
            switch (keycode)
            {
                case Keycode.DpadLeft:
                    return Keys.Left;
                case Keycode.DpadRight:
                    return Keys.Right;
                case Keycode.DpadUp:
                    return Keys.Up;
                case Keycode.DpadDown:
                    return Keys.Down;

                case Keycode.MoveHome:
                    return Keys.Home;
                case Keycode.MoveEnd:
                    return Keys.End;

                case Keycode.ForwardDel:
                    return Keys.ForwardDel;
                case Keycode.Del:
                    return Keys.Del;  // I.E BACKSPACE
                case Keycode.Enter:
                    return Keys.Enter;
                case Keycode.Back:
                    return Keys.Escape;
                case Keycode.Tab:
                    return Keys.Tab;
                case Keycode.Escape:
                    return Keys.Escape;
                case Keycode.Space:
                    return Keys.Space;
                case Keycode.Num0:
                    return Keys.D0;
                case Keycode.Num1:
                    return Keys.D1;
                case Keycode.Num2:
                    return Keys.D2;
                case Keycode.Num3:
                    return Keys.D3;
                case Keycode.Num4:
                    return Keys.D4;
                case Keycode.Num5:
                    return Keys.D5;
                case Keycode.Num6:
                    return Keys.D6;
                case Keycode.Num7:
                    return Keys.D7;
                case Keycode.Num8:
                    return Keys.D8;
                case Keycode.Num9:
                    return Keys.D9;
                case Keycode.Plus:
                    return Keys.Plus;
                case Keycode.Minus:
                    return Keys.Minus;
                case Keycode.PageUp:
                    return Keys.PageUp;
                case Keycode.PageDown:
                    return Keys.PageDown;
                case Keycode.A:
                    return Keys.A;
                case Keycode.B:
                    return Keys.B;
                case Keycode.C:
                    return Keys.C;
                case Keycode.D:
                    return Keys.D;
                case Keycode.E:
                    return Keys.E;
                case Keycode.F:
                    return Keys.F;
                case Keycode.G:
                    return Keys.G;
                case Keycode.H:
                    return Keys.H;
                case Keycode.I:
                    return Keys.I;
                case Keycode.J:
                    return Keys.J;
                case Keycode.K:
                    return Keys.K;
                case Keycode.L:
                    return Keys.L;
                case Keycode.M:
                    return Keys.M;
                case Keycode.N:
                    return Keys.N;
                case Keycode.O:
                    return Keys.O;
                case Keycode.P:
                    return Keys.P;
                case Keycode.Q:
                    return Keys.Q;
                case Keycode.R:
                    return Keys.R;
                case Keycode.S:
                    return Keys.S;
                case Keycode.T:
                    return Keys.T;
                case Keycode.U:
                    return Keys.U;
                case Keycode.V:
                    return Keys.V;
                case Keycode.W:
                    return Keys.W;
                case Keycode.X:
                    return Keys.X;
                case Keycode.Y:
                    return Keys.Y;
                case Keycode.Z:
                    return Keys.Z;

                default:
                    return Keys.Unknown;
            }
        }

        /// <summary>
        /// From API 30 this uses the window insets controller to hide or show the system bars;
        /// older versions set decor view flags. Every caller in this class runs it on the main
        /// thread.
        /// </summary>
        public void UpdateSystemUiVisibility()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
            {
                if (_fullscreen)
                {
                    _activity.Window.SetDecorFitsSystemWindows(false);
                    this.WindowInsetsController.Hide(WindowInsets.Type.SystemBars());
                }
                else
                {
                    _activity.Window.SetDecorFitsSystemWindows(true);
                    this.WindowInsetsController.Show(WindowInsets.Type.SystemBars());
                }
            }
            else
            {
                if (_fullscreen)
                {
                    _activity.Window.DecorView.SystemUiVisibility = FullscreenFlags;
                }
                else
                {
                    _activity.Window.DecorView.SystemUiVisibility = NotFullscreenFlags;
                }
            }
        }

        /// <summary>
        /// Reapplies the flags whenever the system reports a change, so bars the system shows are
        /// hidden again while fullscreen.
        /// </summary>
        public void OnSystemUiVisibilityChange([GeneratedEnum] StatusBarVisibility visibility)
        {
            UpdateSystemUiVisibility();
        }

        /// <summary>
        /// Listener used from API 30. It returns the insets unchanged.
        /// </summary>
        public WindowInsets OnApplyWindowInsets(View v, WindowInsets insets)
        {
            UpdateSystemUiVisibility();
            ApplyDisplayCutout(insets);

            return insets;
        }

        /// <summary>
        /// From API 28 the cutout is read before default handling. On API 30 and later the listener
        /// also calls ApplyDisplayCutout, and its change check stops that from sending a second
        /// event.
        /// </summary>
        public override WindowInsets OnApplyWindowInsets(WindowInsets insets)
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.P)
                ApplyDisplayCutout(insets);

            return base.OnApplyWindowInsets(insets);
        }

        /// <summary>
        /// Does nothing when there is no cutout. An event is raised only when an inset differs: for
        /// example, a top inset going from 0 to 80 updates the mode and posts DisplayModeChange,
        /// and a repeat call with 80 does nothing.
        /// </summary>
        private void ApplyDisplayCutout(WindowInsets insets)
        {
            if (insets.DisplayCutout != null)
            {
                if (_currentMode.Cutout.SafeInsetLeft != insets.DisplayCutout.SafeInsetLeft ||
                    _currentMode.Cutout.SafeInsetRight != insets.DisplayCutout.SafeInsetRight ||
                    _currentMode.Cutout.SafeInsetTop != insets.DisplayCutout.SafeInsetTop ||
                    _currentMode.Cutout.SafeInsetBottom != insets.DisplayCutout.SafeInsetBottom)
                {
                    _currentMode.Cutout.SafeInsetLeft = insets.DisplayCutout.SafeInsetLeft;
                    _currentMode.Cutout.SafeInsetRight = insets.DisplayCutout.SafeInsetRight;
                    _currentMode.Cutout.SafeInsetTop = insets.DisplayCutout.SafeInsetTop;
                    _currentMode.Cutout.SafeInsetBottom = insets.DisplayCutout.SafeInsetBottom;

                    // Posted to the game environment. The lambda reads _currentMode when it runs,
                    // so handlers get the latest mode.
                    _gameThreadEnvironment.MarshalAsync(() => { DisplayModeChange?.Invoke(_currentMode); });
                }
            }
        }
    }
}
