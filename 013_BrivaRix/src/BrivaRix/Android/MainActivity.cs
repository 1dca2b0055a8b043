/*
 * Hosts the game. OnCreate creates the bootstrappers and the deep-link handler, CreateGame builds
 * the game, and setup finishes when the game raises Initialized. At that point it registers the
 * connectivity receiver, replays a held deep link, and starts the test plugin and ANR monitoring.
 * Each lifecycle callback forwards to the ANR monitor once it exists and raises the matching
 * IActivityLifecycle event. MainApplication.MainActivity points at this activity only between
 * create or resume and pause or destroy. Static fields track the first instance and the early
 * bootstrapper across activity instances in one process.
 */
using Android.App;
using Android.Content;
using Android.OS;
using System;
using AndroidUri = Android.Net.Uri;
using Autofac;
using BrivaRix.AutomationTests;
using BrivaRix.Android.BroadcastReceivers;
using BrivaRix.Android.Common;
using ZALVETIA.Android.Common;
using ZALVETIA.Android.Common.ANRs;
using ZALVETIA.Common.Analytics.ANRs.Settings;
using ZALVETIA.Common.Bootstrapper;
using ZALVETIA.Common.Utils;
using Facebook.XA;
using Evtero;
using Evtero.Platform;
using Evtero.Platform.Android;
using Evtero.Src.Utils;
using XLog;
using Slots.Android;
using Slots.Android.Common.Badges;
using Slots.Common;
using Slots.Common.Analytics.EventStreaming;
using Slots.Common.Analytics.SoundVolume;
using Slots.Common.DeveloperTools;
using Slots.Common.FeatureChecker;
using Slots.Common.Utils;
using AndroidActivity = Evtero.Platform.Android.AndroidActivity;

namespace BrivaRix.Android
{
    public abstract class MainActivity : AndroidActivity, IActivityLifecycle
    {
        private readonly TestPluginServerWrapper _testPlugin = new TestPluginServerWrapper();
        /// <summary>
        /// Port of the automation server, which only development and automation-test builds start.
        /// </summary>
        private const int TestPluginPort = 8085;
        /// <summary>
        /// Static and fetched in OnCreate, so log calls made before the first OnCreate are skipped
        /// through the null-conditional.
        /// </summary>
        private static XLog.Logger Log;

        protected AndroidBootstrapper _bootstrapper;
        private NetworkConnectionTypeBroadcastReceiver _connectionTypeBroadcastReceiver;
        /// <summary>
        /// Static, so all instances share it; CreateBootstrappers replaces it whenever a new
        /// instance builds its bootstrappers.
        /// </summary>
        protected static EarlyBootstrapper _earlyBootstrapper;
        private MainApplication _mainApplication;
        /// <summary>
        /// Per instance, so each new activity fetches the logger again on its first OnCreate.
        /// </summary>
        private bool _isInitialized;
        /// <summary>
        /// Static, so it outlives a single instance; the first activity created in the process
        /// keeps this slot until it is destroyed.
        /// </summary>
        private static MainActivity InitialInstanceOfActivity;

        public event Action<Bundle> Created;
        public event Action Stopped;
        public event Action Resumed;
        public event Action Paused;
        public event Action Destroyed;
        public event Action<int, Result, Intent> Resulted;
        public event Action<Bundle> StateSaved;
        public event Action LowMemory;
        public event Action<TrimMemory> MemoryNotification;

        protected AndroidDeepLinkHandler DeepLinkHandler;
        private AnrMonitoringLifecycle _anrMonitoringLifecycle;
        private AndroidPerformanceMonitoringIntentHandler _androidIntentHandler;

        public Activity Activity => this;

        protected abstract AndroidBootstrapper CreateBootstrapper();
        
        protected abstract EarlyBootstrapper CreateEarlyBootstrapper();

        /// <summary>
        /// Static, so it reflects the most recently created instance: true when that instance holds
        /// the first-instance slot.
        /// </summary>
        public static bool IsInstanceStateCorrect { get; private set; }

        protected AndroidBootstrapper Bootstrapper => _bootstrapper;
        public AndroidEventAggregator EventAggregator { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            if (InitialInstanceOfActivity == null)
            {
                InitialInstanceOfActivity = this;
            }

            // Example: activity A is created, then B while A still lives, so B sets this to false.
            // Once A is destroyed the slot is freed, and the next instance created becomes the
            // first again.
            IsInstanceStateCorrect = InitialInstanceOfActivity == this;

            if (!_isInitialized)
            {
                Log = XLog.LogManager.Default.GetLogger($"{nameof(MainActivity)}");
                _isInitialized = true;
                WriteLogInfo("OnCreate initialize early bootstrapper");
                if (!IsInstanceStateCorrect)
                {
                    WriteLogInfo("In one process trying to start few activities");
                }
            }

            // Restarted on each creation and stopped and reset in OnDestroy, so the measurement
            // spans one activity instance.
            Dev.PerformanceMeasure.Restart();

            base.OnCreate(bundle);
            
            // Must come before the steps below and before any later callbacks. It creates
            // DeepLinkHandler, which OnNewIntent uses, and the bootstrapper that CreateGame hands
            // to the game.
            CreateBootstrappers();
              
            EventAggregator = new AndroidEventAggregator();
            
            SetupActivityToApplication(true);
           
            // The aggregator event and the Created event get the same bundle, which is null on a
            // fresh start.
            EventAggregator.OnCreate.Raise(new Tuple<Activity, Bundle>(this, bundle));
            
            Created?.Invoke(bundle);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            
            Resulted?.Invoke(requestCode, resultCode, data);
        }

        public override void OnSaveInstanceState(Bundle outState, PersistableBundle outPersistentState)
        {
            base.OnSaveInstanceState(outState, outPersistentState);
            
            StateSaved?.Invoke(outState);
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            
            // Before game initialization the handler only stores the intent; afterwards it
            // dispatches the link.
            DeepLinkHandler.HandleIntent(intent);
            // The monitoring handler is created lazily; if the early bootstrapper is null, the
            // handler receives null settings.
            if (_androidIntentHandler == null)
            {
                CreateMonitoringIntent();
            }

            _androidIntentHandler.HandleIntent(intent);
           
            EventAggregator.OnNewIntent.Raise(intent);
        }

        private void CreateMonitoringIntent()
        {
            _androidIntentHandler = new AndroidPerformanceMonitoringIntentHandler(_earlyBootstrapper?.Settings);
        }
        private void KillApplication()
        {
            WriteLogInfo("Kill application");
            // Requires the early bootstrapper, which OnCreate sets; the game reaches this method
            // through the delegate passed in CreateGame.
            _earlyBootstrapper.KillApp.Invoke();
        }
        protected override void OnStop()
        {
            // ANR monitor calls are skipped until TryCreateAnrMonitoringLifecycle has run after
            // game initialization.
            _anrMonitoringLifecycle?.OnStop();
            base.OnStop();
            Stopped?.Invoke();
        }

        protected override void OnStart()
        {
            _anrMonitoringLifecycle?.OnStart();
            base.OnStart();

            try
            {
                // Clears every notification the app has posted each time the activity becomes
                // visible; a failure is logged and start-up continues.
                var notificationManager = (NotificationManager)GetSystemService(NotificationService);
                notificationManager.CancelAll();
            }
            catch (Exception e)
            {
                Log?.Error("Error while notificationManager.CancelAll", e);
            }
        }

        protected override void OnDestroy()
        {
            _anrMonitoringLifecycle?.OnDestroy();
            _testPlugin.Stop();

            // Flushes buffered log entries before the rest of the tear-down.
            LogManager.Default?.Flush();

            SetupActivityToApplication(false);

            // Frees the first-instance slot so that a later activity can claim it and see
            // IsInstanceStateCorrect as true.
            if (InitialInstanceOfActivity == this)
            {
                InitialInstanceOfActivity = null;
            }

            // Null until AfterGameInitialized, so unregistering is skipped when the game never
            // initialized.
            if (_connectionTypeBroadcastReceiver != null)
            {
                UnregisterReceiver(_connectionTypeBroadcastReceiver);
            }

            Dev.PerformanceMeasure.Stop();
            Dev.PerformanceMeasure.Reset();

            base.OnDestroy();
            Destroyed?.Invoke();
        }

        protected override void OnResume()
        {
            _anrMonitoringLifecycle?.OnResume();
            SetupActivityToApplication(true);
            // Clears the launcher badge count each time the activity resumes.
            BadgeService.GetInstance(ApplicationContext).ResetBadgeCount();
            base.OnResume();
            Resumed?.Invoke();
        }

        protected override void OnPause()
        {
            _anrMonitoringLifecycle?.OnPause();
            LogManager.Default?.Flush();
            // Clears the application's activity reference, so OneRewardWidget.OpenPopup does
            // nothing while the activity is paused.
            SetupActivityToApplication(false);
            base.OnPause();
            Paused?.Invoke();
        }

        public override void OnWindowFocusChanged(bool hasFocus)
        {
            base.OnWindowFocusChanged(hasFocus);
        }

        public override void OnLowMemory()
        {
            LowMemory?.Invoke();
            base.OnLowMemory();
        }

        public override void OnTrimMemory(TrimMemory level)
        {
            base.OnTrimMemory(level);

            // Only the RunningLow and RunningCritical levels reach MemoryNotification; all other
            // levels go only to the base class.
            if (level == TrimMemory.RunningLow
                || level == TrimMemory.RunningCritical)
            {
                MemoryNotification?.Invoke(level);
            }
        }

        /// <summary>
        /// Adapts a managed Action to Android's dialog cancel listener; deriving from
        /// Java.Lang.Object lets an instance be handed to Java code.
        /// </summary>
        private sealed class OnCancelListener : Java.Lang.Object, IDialogInterfaceOnCancelListener
        {
            private readonly Action _action;

            public OnCancelListener(Action action)
            {
                _action = action;
            }

            public void OnCancel(IDialogInterface dialog)
            {
                _action();
            }
        }

        public override AndroidPlatformOptions CreatePlatformOptions()
        {
            return new AndroidPlatformOptions
            {
                OpenGlEsVersion = 2,
                ProcessKeyPressesAsynchronously = true,
                ProcessPauseResumeAsynchronously = true
            };
        }

        public override Game CreateGame(IPlatform platform)
        {
            Guard.Initialize(platform.MainThreadEnvironment, platform.GameThreadEnvironment);
            platform.GameView.Fullscreen = true;
            var exitHandle = new ApplicationExitWithoutBackButton();
            // Passes KillApplication as a delegate the game can invoke.
            var game = new AndroidSlotsGame(Platform, Bootstrapper, exitHandle, KillApplication);
            // Subscribed before returning, so the remaining setup waits for the game's Initialized
            // event rather than running here.
            game.Initialized += () => OnGameInitialized(game);

            return game;
        }

        private void CreateBootstrappers()
        {
            // _bootstrapper starts null in each instance, so every new activity runs this block
            // and replaces the shared early bootstrapper.
            if (_earlyBootstrapper == null || _bootstrapper == null)
            {
                _earlyBootstrapper = CreateEarlyBootstrapper();

                DeepLinkHandler = new AndroidDeepLinkHandler(_earlyBootstrapper.Settings);

                // The early bootstrapper is initialized with the handler before the launch intent
                // is passed in. Because the game is not yet initialized, that intent is only
                // stored.
                _earlyBootstrapper.Initialize(DeepLinkHandler);
                
                DeepLinkHandler.HandleIntent(Intent);

                if (_androidIntentHandler == null)
                {
                    CreateMonitoringIntent();
                }

                _androidIntentHandler.HandleIntent(Intent);
                
                _bootstrapper = CreateBootstrapper();
            }
        }

        protected virtual void AfterGameInitialized(Game game)
        {
            // This is the container's aggregator, not the EventAggregator property created in
            // OnCreate.
            var eventAggregator = _bootstrapper.Container.Resolve<IEventAggregator>();
            _earlyBootstrapper.ResolveInstancesAfterGameInitialized();

            _connectionTypeBroadcastReceiver = new NetworkConnectionTypeBroadcastReceiver(eventAggregator);
            // The filter string is the value of ConnectivityManager.ConnectivityAction, so the
            // receiver's action check passes.
            RegisterReceiver(_connectionTypeBroadcastReceiver, new IntentFilter("android.net.conn.CONNECTIVITY_CHANGE"));

            // Runs after the receiver is registered and replays any deep link held since launch.
            DeepLinkHandler.OnGameInitialized();
            RegisterAudioVolumeTracker();
        }

        private void RegisterAudioVolumeTracker()
        {
            try
            {
                // The resolved tracker is not kept. The typed parameter supplies a Handler on the
                // main looper, and any failure is logged without stopping initialization.
                _bootstrapper.Container.Resolve<IPlatformAudioVolumeTracker>(new TypedParameter(
                    typeof(global::Android.OS.Handler), new global::Android.OS.Handler(global::Android.OS.Looper.MainLooper)));
            }
            catch (Exception ex)
            {
                Log?.Error("PlatformAudioVolumeTracker init failed.", ex);
            }
        }

        private void OnGameInitialized(Game game)
        {
            // Subclass setup runs first, then the test plugin; the as-cast passes null when the
            // game is not a GameV3.
            AfterGameInitialized(game);
            _testPlugin.Initialize(game as GameV3, _bootstrapper.Container, HostingPlatform.Android, TestPluginPort);
            _testPlugin.Start();
            StrictModeViolationListener.Initialize(_bootstrapper.Container.Resolve<IEventStream>());
            TryCreateAnrMonitoringLifecycle();
        }

        private void TryCreateAnrMonitoringLifecycle()
        {
            // Created at most once per activity instance, but OnCreate is forwarded to it each
            // time the game initializes.
            if (_anrMonitoringLifecycle == null)
            {
                _anrMonitoringLifecycle = new AnrMonitoringLifecycle(
                    _bootstrapper.Container.Resolve<IEventStream>(),
                    _bootstrapper.Container.Resolve<IAnrReportingSettings>(),
                    _bootstrapper.Container.Resolve<IEventAggregator>(),
                    _bootstrapper.Container.Resolve<ILobbyV2Checker>());
            }

            _anrMonitoringLifecycle?.OnCreate();
        }

        private void SetupActivityToApplication(bool setup)
        {
            if (_mainApplication == null)
            {
                // Cached once; if the application context is not a MainApplication, nothing is
                // set.
                _mainApplication = ApplicationContext as MainApplication;
            }

            if (_mainApplication != null)
            {
                _mainApplication.MainActivity = setup ? this : null;
            }
        }

        private void WriteLogInfo(string content)
        {
            Log?.Info(content);
        }
    }
}
