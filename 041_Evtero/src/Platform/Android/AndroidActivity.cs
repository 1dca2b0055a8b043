using System;
using Evtero.Internal.NativeBindings;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Evtero.Dev;

namespace Evtero.Platform.Android
{
    /// <summary>
    /// Represents an <see cref="Activity"/> which hosts the Android version of a Evtero <see cref="Game"/>.
    /// </summary>
    /// <remarks>
    /// You should derive from <see cref="AndroidActivity"/>, override <see cref="CreateGame"/>, then attach your Android-specific initialization code to <see cref="Starting"/> and other associated events.
    /// </remarks>
    public abstract class AndroidActivity : Activity
    {
        #region Events

        /// <summary>
        /// This Event will be fired during OnCreate
        /// </summary>
        public event Action<Bundle> Creating;

        /// <summary>
        /// This Event will be fired at the end of OnStart
        /// </summary>
        public event Action Starting;

        /// <summary>
        /// This Event will be fired during OnStop
        /// </summary>
        public event Action Stopping;

        /// <summary>
        /// This Event will be fired during OnDestroy
        /// </summary>
        public event Action Destroying;

        /// <summary>
        /// This Event will be fired during OnSaveInstanceState
        /// </summary>
        public event Action<Bundle> SavingInstanceState;

        /// <summary>
        /// This Event will be fired during OnActivityResult
        /// </summary>
        public event Action<ActivityResult> ActivityResulting;

        /// <summary>
        /// This Event will be fired when ActivityState changed
        /// </summary>
        public event Action<ActivityState> ActivityStateChanged;
        #endregion

        /// <summary>
        /// Guarded by the lock object so game creation on platform initialisation cannot race with
        /// destruction.
        /// </summary>
        private bool _isDestroyed;
        private readonly object _lockObject = new();

        protected AndroidActivity()
        {
            NativeInitializer.Initialize();
        }

        /// <summary>
        /// Create platform options
        /// </summary>
        public abstract AndroidPlatformOptions CreatePlatformOptions();

        /// <summary>
        /// Create the game object to host, called once the platform is initialized.
        /// </summary>
        /// <returns>game</returns>
        public abstract Game CreateGame(IPlatform platform);

        private Game _game;
        private void OnPlatformInitialized()
        {
            lock (_lockObject)
            {
                // Initialisation can complete after the activity is destroyed; no game is created
                // then.
                if (_isDestroyed) return;

                _game = CreateGame(_platform);
                _game.Run();
            }
        }

        private Platform _platform;
        public IPlatform Platform => _platform;

        private ActivityResult _actResult;
        public ActivityResult LastActivityResult => _actResult;

        private ActivityState _activityState;
        public ActivityState ActivityState => _activityState;
        #region Activity event handling

        protected override void OnCreate(Bundle bundle)
        {
            _isDestroyed = false;

            if (Log.Handler == null)
                Log.Handler = new DefaultLogHandler(new ConsoleLogOutput());

            base.OnCreate(bundle);

            _platform = new Platform(this, CreatePlatformOptions(), OnPlatformInitialized);
            TakeKeyEvents(true);

            if (Creating != null) Creating(bundle);
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Multi-window mode is only queried on Android N and later; on older versions the flag
            // stays cleared.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
            {
                if (IsInMultiWindowMode)
                    _activityState |= ActivityState.MultiWindow;
                else
                    _activityState &= ~ActivityState.MultiWindow;
            }

            if (Starting != null) Starting();
        }

        protected override void OnStop()
        {
            base.OnStop();

            if (Stopping != null) Stopping();
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            _actResult.ResultCode = resultCode;
            _actResult.RequestCode = requestCode;
            _actResult.Data = data;

            if (ActivityResulting != null) ActivityResulting(_actResult);
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);

            if (SavingInstanceState != null) SavingInstanceState(outState);
        }
        #endregion

        #region Activity state handling

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);

            if (hasFocus)
                _activityState |= ActivityState.Focused;
            else
                _activityState &= ~ActivityState.Focused;

            UpdateActivityState(_activityState);
        }

        public override void OnMultiWindowModeChanged(bool isInMultiWindowMode, Configuration config)
        {
            base.OnMultiWindowModeChanged(isInMultiWindowMode, config);

            if (isInMultiWindowMode)
                _activityState |= ActivityState.MultiWindow;
            else
                _activityState &= ~ActivityState.MultiWindow;

            UpdateActivityState(_activityState);
        }

        protected override void OnResume()
        {
            base.OnResume();

            _activityState |= ActivityState.Active;
            UpdateActivityState(_activityState);

            // Reapplied on every resume because the system can reset UI visibility while the
            // activity is paused.
            _platform.AndroidView.UpdateSystemUiVisibility();
        }

        protected override void OnPause()
        {
            base.OnPause();

            _activityState &= ~ActivityState.Active;
            UpdateActivityState(_activityState);
        }

        /// <summary>
        /// Async void, so the lifecycle does not wait; the platform is disposed only after the game
        /// has been disposed on the render context.
        /// </summary>
        protected override async void OnDestroy()
        {
            base.OnDestroy();

            lock (_lockObject)
                _isDestroyed = true;

            if (Destroying != null)
                Destroying();

            // Wrap the call into a Task to ensure switching context complete before actually destroying
            if (((AndroidPlatformOptions)_platform.Options).ProcessPauseResumeAsynchronously)
            {
                // Switch to the render context before disposing so GL resources are released on
                // the thread that owns them.
                await SwitchContext.To(_platform.AndroidView, false);
                _game?.Dispose();
            }
            else
            {
                // Disposes the game on the render thread; a null game is passed through when
                // initialisation never finished.
                _platform.AndroidView.DisposeInRenderThread(_game);
            }

            _platform.Dispose();
        }

        /// <summary>
        /// Updates the activity state.
        /// </summary>
        /// <param name="activityState">State of the activity.</param>
        protected void UpdateActivityState(ActivityState activityState)
        {
            // The game resumes when active and focused, or active in multi-window mode where the
            // window may lack focus while still visible.
            if ((activityState & ActivityState.ActiveFocused) == ActivityState.ActiveFocused || (activityState & ActivityState.ActiveMultiWindow) == ActivityState.ActiveMultiWindow)
            {
                _game?.Resume();
            }
            else if ((activityState & ActivityState.Active) == 0 && (activityState & ActivityState.MultiWindow) == 0)
            {
                _game?.Pause();
            }

            if ((activityState & ActivityState.Focused) != 0)
            {
                _platform.AndroidView.RequestFocus();
            }

            if (ActivityStateChanged != null) ActivityStateChanged(activityState);
        }

        /// <summary>
        /// This can follow OnDestroy, so the game and platform may be disposed twice.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _game?.Dispose();
                _platform.Dispose();
            }
            
            base.Dispose(disposing);
        }
        #endregion

        #region Motion and Touch handling

        public override bool OnGenericMotionEvent(MotionEvent e)
        {
            var touch = (Input.AndroidTouchPanel)_platform.TouchPanel;
            touch?.OnMotionEvent(e);
            // Motion and touch events are always reported as handled, even without a touch panel.
            return true;
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            var touch = (Input.AndroidTouchPanel)_platform.TouchPanel;
            touch?.OnTouchEvent(e);
            return true;
        }
        #endregion
    }
}
