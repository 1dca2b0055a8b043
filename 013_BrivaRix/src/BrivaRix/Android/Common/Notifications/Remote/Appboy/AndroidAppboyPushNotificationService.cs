/*
 * Connects the shared push-notification service base to the Braze SDK on Android. The constructor
 * reuses the handler already set as Braze's custom notification factory, or creates one, and
 * forwards that handler's deep-link event to the deep link handler. InitializePlatform creates the
 * notification channel, configures Braze with the SDK key and installs the handler as the factory.
 * When configuration succeeds, it also fetches the Firebase token and sends data. The lifecycle
 * overrides switch the handler off on init and resume, and set it from the OS setting on pause and
 * close. Dispose removes both subscriptions.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using BrivaRix.Android.Common.Notifications.Remote;
using ZALVETIA.Android.Common.Notifications.Remote;
using ZALVETIA.Common.Notifications.Remote;
using Slots.Android;
using Slots.Common;
using Slots.Common.DeepLinks;
using Slots.Common.Notifications.Remote;
using Core.Utils;
using XLog;
using System.Runtime.CompilerServices;
using Application = Android.App.Application;

namespace BrivaRix.Android.Common.Notifications.Remote.Appboy
{
    public class AndroidAppboyPushNotificationService : AppBoyPushNotificationServiceBase
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidAppboyPushNotificationService));

        private readonly Activity _activity;
        private readonly AndroidEventAggregator _androidEventAggregator;
        private readonly IDeepLinkHandler _deepLinkHandler;
        private readonly FirebaseCloudMessaging _cloudMessaging;

        private readonly AndroidAppboyPushNotificationHandler _pushNotificationHandler;

        /// <summary>
        /// The Braze instance is looked up from the activity on every access rather than cached.
        /// </summary>
        private Com.Braze.Braze AppboyInstance => Com.Braze.Braze.GetInstance(_activity);

        public AndroidAppboyPushNotificationService(Activity activity,
                                                    IPushNotificationSettings settings,
                                                    AndroidEventAggregator androidEventAggregator,
                                                    IEventAggregator eventAggregator,
                                                    PushUserInfo pushUserInfo,
                                                    RootEventAggregator rootEventAggregator,
                                                    IPushNotificationAnalytics analytics,
                                                    IGameSession gameSession,
                                                    IDeepLinkHandler deepLinkHandler,
                                                    FirebaseCloudMessaging cloudMessaging)
            : base(settings, eventAggregator, pushUserInfo, rootEventAggregator, analytics, gameSession)
        {
            _activity = activity;
            _androidEventAggregator = androidEventAggregator;
            _deepLinkHandler = deepLinkHandler;
            _cloudMessaging = cloudMessaging;

            // The cast throws InvalidCastException if another factory type is already registered
            // with Braze. Reusing an existing handler keeps one factory across service instances.
            _pushNotificationHandler = (AndroidAppboyPushNotificationHandler)Com.Braze.Braze.CustomBrazeNotificationFactory ??
                                       new AndroidAppboyPushNotificationHandler();
            
            _pushNotificationHandler.NotificationReceivedInForeground += OnNotificationReceivedInForeground;
            _androidEventAggregator.OnCreate.Subscribe(OnApplicationCreate);
        }

        protected override async Task<bool> InitializePlatform()
        {
            // Returns whether Braze.Configure succeeded. The token setup and data send run only
            // when it did.
            var isSuccess = InitAppboy();

            if (isSuccess)
            {
                // The token setup is awaited first, so DeviceToken is already updated when
                // SendDataAsync runs.
                await SetupPushTokenAsync();
                await base.SendDataAsync();
            }

            return isSuccess;
        }
        
        private bool InitAppboy()
        {
            Log.Info("Init Appboy with SDK key");

            // The channel is created before Braze is configured. Its ID matches the one the
            // handler sets on every notification.
            CreateNotificationChannel();

            // Braze's own Firebase registration is turned off; the token is supplied by hand in
            // SetupPushTokenAsync.
            var configuration = new Com.Braze.Configuration.BrazeConfig.Builder()
                .SetIsFirebaseCloudMessagingRegistrationEnabled(false)
                .SetApiKey(_settings.ApiSdkKey)
                .Build();
            
            var result = Com.Braze.Braze.Configure(_activity, configuration);
            // The handler becomes the Braze factory whether or not Configure succeeded.
            Com.Braze.Braze.CustomBrazeNotificationFactory = _pushNotificationHandler;
            
            _activity.Application.RegisterActivityLifecycleCallbacks(new Com.Braze.BrazeActivityLifecycleCallbackListener());
            // The handler starts disabled, so pushes are not built until Paused or AppClosing
            // enables them.
            UpdatePushShowingBehaviour(false);
            
            return result;
        }

        private void CreateNotificationChannel()
        {
            var notificationManager = _activity.GetSystemService(Context.NotificationService) as NotificationManager;

            // Notification channels exist only from API 26. The existing-channel check means
            // repeated init does not create the channel again.
            if ((int)Build.VERSION.SdkInt >= 26)
            {
                if (notificationManager != null && notificationManager.GetNotificationChannel("com_appboy_default_notification_channel") == null)
                {
                    var channel = new NotificationChannel("com_appboy_default_notification_channel", "Lantavex Casino", NotificationImportance.High);
                    channel.EnableLights(true);
                    channel.EnableVibration(true);
                    notificationManager.CreateNotificationChannel(channel);
                }
            }
        }

        protected override void SetupPlatformUserAlias()
        {
            // Switches the Braze user to the alias kept in the shared push user info.
            AppboyInstance.ChangeUser(_pushUserInfo.Alias);
        }

        protected override void SendDataToService()
        {
            AppboyInstance.RequestImmediateDataFlush();
        }

        /// <summary>
        /// Runs on TaskUtils.Run. Every exception is caught and logged, so the task completes
        /// normally and InitializePlatform still goes on to send data.
        /// </summary>
        private Task SetupPushTokenAsync()
        {
            return TaskUtils.Run(() =>
            {
                try
                {
                    Log.Info($"{nameof(SetupPushTokenAsync)} in context {_activity.GetHashCode()}");

                    var token = _cloudMessaging.GetToken(_settings.SenderId);
                    // The token is passed to Braze and stored only when it differs from the
                    // current DeviceToken.
                    if (base.DeviceToken != token)
                    {
                        AppboyInstance.RegisteredPushToken = token;
                        base.DeviceToken = token;
                    }

                    Log.Info($"Appboy push token = {DeviceToken}");
                }
                catch (Exception e)
                {
                    Log.Error("Failed to register push token", e);
                }
            });
        }

        private void OnApplicationCreate(Tuple<Activity, Bundle> bundle)
        {
        }

        private void UpdatePushShowingBehaviour(bool enabled)
        {
            _pushNotificationHandler.IsEnabled = enabled;
        }

        protected override void Resumed()
        {
            // The base runs first, then pushes are suppressed again.
            base.Resumed();
            UpdatePushShowingBehaviour(false);
        }

        protected override void AppClosing()
        {
            base.AppClosing();
            // After the base closing logic, the handler is enabled exactly when notifications are
            // allowed in the OS settings.
            UpdatePushShowingBehaviour(IsEnabledInOsSettings);
        }

        protected override void Paused()
        {
            base.Paused();
            // On pause, the handler follows the OS setting in the same way as on closing.
            UpdatePushShowingBehaviour(IsEnabledInOsSettings);
        }

        /// <summary>
        /// Receives links that the disabled handler raised instead of showing a notification.
        /// </summary>
        private void OnNotificationReceivedInForeground(DeepLinkData deepLinkData)
        {
            _deepLinkHandler.HandleLink(deepLinkData);
        }

        public override void Dispose()
        {
            // Both subscriptions made in the constructor are removed before the base disposes.
            _androidEventAggregator.OnCreate.Unsubscribe(OnApplicationCreate);
            _pushNotificationHandler.NotificationReceivedInForeground -= OnNotificationReceivedInForeground;

            base.Dispose();
        }
    }
}
