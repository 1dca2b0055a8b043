// Stand-in for Android.App.Activity and the host's activity manager: starting an intent that
// names an activity class makes the activity on the main looper and runs OnCreate, OnStart and
// OnResume; Finish runs OnPause, OnStop and OnDestroy and hands the result back to the starter.
using System;
using Android.Content;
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

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }

        /// <summary>The activity's content view, sized to the stand-in device's screen.</summary>
        public View ContentView { get; private set; }

        public void SetContentView(View view)
        {
            var metrics = Resources.DisplayMetrics;
            view.Width = metrics.WidthPixels;
            view.Height = metrics.HeightPixels;
            ContentView = view;
            view.RequestLayout();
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
                OnPause();
                OnStop();
                OnDestroy();
                IsDestroyed = true;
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
        }
    }

    /// <summary>The host's activity manager: only intents that name an activity class resolve.</summary>
    static class ActivityThread
    {
        internal static void Start(Context context, Intent intent, Activity caller, int requestCode)
        {
            var type = intent.ComponentType;
            if (type == null || !typeof(Activity).IsAssignableFrom(type))
                throw new ActivityNotFoundException("No Activity found to handle Intent { act=" + intent.Action + " dat=" + intent.Data + " }");
            Looper.MainLooper.Enqueue(() => ((Activity)Activator.CreateInstance(type)).Launch(intent, caller, requestCode));
        }
    }
}
