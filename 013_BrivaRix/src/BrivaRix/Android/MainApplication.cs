/*
 * Application entry point. It registers the app and its Facebook SDK metadata with Android, and
 * logs unobserved task exceptions and marks them observed. In the main process only, it
 * initializes Facebook, sets the Appboy push notification factory and registers for Firebase Cloud
 * Messaging. MainActivity stores itself in the MainActivity property while active.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;
using Facebook.XA;
using XLog;

namespace BrivaRix.Android
{
    [Application(
        Name = "com.telrania.lantavexcasino.BrivaRixApplication",
        Label = "BrivaRix", 
        Icon = "@drawable/icon")]
    [MetaData("com.facebook.sdk.ApplicationId", 
        Value = "@string/facebook_app_id")]
    [MetaData("com.facebook.sdk.ClientToken", Value = "YOUR_FACEBOOK_CLIENT_TOKEN")]
    public class MainApplication : Application
    {
        private static readonly Logger logger = LogManager.Default.GetLogger("MainApplication");
        private bool? _isMainProcess;

        /// <summary>
        /// Compared against the package name, which Android uses as the default process name, and
        /// cached after the first read.
        /// </summary>
        protected bool IsMainProcess
        {
            get
            {
                if (_isMainProcess == null)
                {
                    _isMainProcess = GetCurrentProcessName() == PackageName;
                }

                return _isMainProcess.Value;
            }
        }

        public MainActivity MainActivity { get; set; }

        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
            // Subscribed in the constructor, so it applies in every process of the app, not only
            // the main one.
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
        }

        private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            try
            {
                logger?.Error("UnobservedTaskException. Setting observed", e.Exception);
                // SetObserved marks the exception as handled; the empty catch keeps any failure
                // here from leaving the handler.
                e.SetObserved();
            }
            catch
            {
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
            // Secondary processes skip SDK setup, so Facebook, Appboy and FCM are set up only in
            // the main process.
            if (IsMainProcess)
            {
                AndroidFacebook.Initialize(ApplicationContext, "YOUR_FACEBOOK_APP_ID");

                Com.Braze.Braze.CustomBrazeNotificationFactory = new Common.Notifications.Remote.AndroidAppboyPushNotificationHandler();
                ZALVETIA.Android.Common.Notifications.Remote.FirebaseCloudMessaging.Instance.Register(this);
            }
        }

        private string GetCurrentProcessName()
        {
            // From API 28, Application.ProcessName is used. Older versions look up this process id
            // among the running processes and fall back to the package name, which then counts as
            // the main process.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 28)
            {
                return Application.ProcessName;
            }

            int pid = global::Android.OS.Process.MyPid();
            var processes = ((ActivityManager)GetSystemService(ActivityService))?.RunningAppProcesses;

            var processName = processes?.FirstOrDefault(p => p.Pid == pid)?.ProcessName;
            return processName ?? PackageName;
        }
    }
}
