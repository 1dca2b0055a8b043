// Stand-in for Android.App.Activity and the host's activity manager: starting an intent that
// names an activity class makes the activity on the main looper and runs OnCreate, OnStart and
// OnResume, then shows its window (its content is attached) and gives it the focus; Finish takes
// the focus, runs OnPause, OnStop and OnDestroy, removes the window and hands the result back to
// the starter. The activity's window fills the stand-in device's screen; it is never in
// multi-window mode.
using System;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        Ok = -1,
        FirstUser = 1,
    }

    [Register("android/app/Activity", DoNotGenerateAcw = true)]
    public class Activity : ContextWrapper
    {
        Activity caller;
        int requestCode = -1;
        Result resultCode = Result.Canceled;
        Intent resultData;

        public Activity() { }
        protected Activity(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer) { }

        public Intent Intent { get; set; }
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed { get; private set; }
        public Application Application => Application.Context as Application;
        public bool IsInMultiWindowMode => false;
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public IWindowManager WindowManager => Android.Views.WindowManager.Device;
        public Window Window => window ??= new Window(this);
        Window window;
        bool takesKeyEvents;

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState) => OnSaveInstanceState(outState);
        protected virtual void OnNewIntent(Intent intent) { }
        public virtual void OnLowMemory() { }
        public virtual void OnTrimMemory(TrimMemory level) { }
        public virtual void OnWindowFocusChanged(bool hasFocus) { }
        public virtual void OnMultiWindowModeChanged(bool isInMultiWindowMode, Configuration newConfig) { }
        public virtual bool OnTouchEvent(MotionEvent e) => false;

        /// <summary>
        /// Runtime permissions: the stand-in device grants none, and no user answers a request, so
        /// each request ends denied (on the main looper, as the system's dialog answers).
        /// </summary>
        public Permission CheckSelfPermission(string permission) => Permission.Denied;
        public bool ShouldShowRequestPermissionRationale(string permission) => false;
        public void RequestPermissions(string[] permissions, int requestCode) =>
            new Handler(Looper.MainLooper).Post(() => OnRequestPermissionsResult(requestCode, permissions, Array.ConvertAll(permissions, _ => Permission.Denied)));
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual bool OnGenericMotionEvent(MotionEvent e) => false;

        /// <summary>Asks for the key events that no view of the window takes.</summary>
        public void TakeKeyEvents(bool get) => takesKeyEvents = get;

        /// <summary>Hands a key event to the window's content as the host does, then to the
        /// activity if it takes key events (Back finishes it).</summary>
        public virtual bool DispatchKeyEvent(KeyEvent e)
        {
            if (ContentView != null && ContentView.DispatchKeyEvent(e))
                return true;
            if (takesKeyEvents && e.KeyCode == Keycode.Back && e.Action == KeyEventActions.Up) {
                Finish();
                return true;
            }
            return false;
        }

        /// <summary>The activity's content view, sized to the stand-in device's screen.</summary>
        public View ContentView { get; private set; }

        public void SetContentView(View view)
        {
            var metrics = Resources.DisplayMetrics;
            var decor = (ViewGroup)Window.DecorView;
            decor.Width = view.Width = metrics.WidthPixels;
            decor.Height = view.Height = metrics.HeightPixels;
            if (ContentView != null)
                decor.RemoveView(ContentView);
            ContentView = view;
            decor.AddView(view);
        }

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public virtual void StartActivityForResult(Intent intent, int requestCode) => ActivityThread.Start(this, intent, this, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);
        public void SetResult(Result resultCode, Intent data)
        {
            this.resultCode = resultCode;
            resultData = data;
        }

        public void RunOnUiThread(Action action)
        {
            if (Looper.MainLooper.IsCurrentThread)
                action();
            else
                Looper.MainLooper.Enqueue(action);
        }

        public virtual void Finish()
        {
            if (IsFinishing)
                return;
            IsFinishing = true;
            Looper.MainLooper.Enqueue(() => {
                OnWindowFocusChanged(false);
                OnPause();
                Application.TellActivityLifecycle(this, false);
                OnStop();
                OnDestroy();
                IsDestroyed = true;
                ((Window.DecorViewGroup)Window.DecorView).Detach();
                if (caller != null && requestCode >= 0)
                    caller.OnActivityResult(requestCode, resultCode, resultData);
            });
        }

        internal void Launch(Intent intent, Activity caller, int requestCode)
        {
            Intent = intent;
            this.caller = caller;
            this.requestCode = requestCode;
            OnCreate(null);
            OnStart();
            OnResume();
            Application.TellActivityLifecycle(this, true);
            ((Window.DecorViewGroup)Window.DecorView).Attach();
            OnWindowFocusChanged(true);
        }
    }
}
