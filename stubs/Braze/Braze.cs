// Stand-in for the Braze SDK, a marketing push service that is not rebuilt: no Braze server reaches
// this host, so no push arrives by itself; a push payload that the app is handed is built into a
// notification by the app's factory with the SDK's helpers (title "t", text "a", the payload's
// extras as the opened intent's), and an opened notification routes to its "uri" link.
using System;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using AndroidX.Core.App;
using Com.Braze.Configuration;
using Com.Braze.Models.Push;

namespace Com.Braze
{
    [Register("com/braze/IBrazeNotificationFactory", DoNotGenerateAcw = true)]
    public interface IBrazeNotificationFactory : IJavaObject
    {
        Notification CreateNotification(BrazeNotificationPayload payload);

        Notification CreateNotification(BrazeConfigurationProvider configProvider, Context context, Bundle notificationExtras, Bundle brazeExtras);
    }

    /// <summary>The SDK's instance: its configuration, the user and the device's push token it
    /// holds for its server (with no server here, a flush sends nothing).</summary>
    [Register("com/braze/Braze", DoNotGenerateAcw = true)]
    public class Braze : Java.Lang.Object
    {
        static readonly Braze instance = new Braze();

        /// <summary>The app's factory of push notifications, or null for the SDK's own.</summary>
        public static IBrazeNotificationFactory CustomBrazeNotificationFactory { get; set; }

        public static Braze GetInstance(Context context) => instance;

        /// <summary>Takes the configuration; false without an API key.</summary>
        public static bool Configure(Context context, Configuration.BrazeConfig config)
        {
            instance.Config = config;
            return !string.IsNullOrEmpty(config.ApiKey);
        }

        public Configuration.BrazeConfig Config { get; private set; }

        public string UserId { get; private set; }

        public string RegisteredPushToken { get; set; }

        /// <summary>Whether an activity of the app is in front (a session is open).</summary>
        public bool SessionOpen { get; internal set; }

        public void ChangeUser(string userId) => UserId = userId;

        public void RequestImmediateDataFlush() { }
    }

    /// <summary>Opens the SDK's session while an activity of the app is in front.</summary>
    public class BrazeActivityLifecycleCallbackListener : Java.Lang.Object, Application.IActivityLifecycleCallbacks
    {
        public void OnActivityResumed(Activity activity) => Braze.GetInstance(activity).SessionOpen = true;

        public void OnActivityPaused(Activity activity) => Braze.GetInstance(activity).SessionOpen = false;
    }
}

namespace Com.Braze.Configuration
{
    [Register("com/braze/configuration/BrazeConfig", DoNotGenerateAcw = true)]
    public class BrazeConfig : Java.Lang.Object
    {
        public string ApiKey { get; private set; }

        public bool IsFirebaseCloudMessagingRegistrationEnabled { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly BrazeConfig config = new BrazeConfig();

            public Builder SetApiKey(string apiKey) { config.ApiKey = apiKey; return this; }

            public Builder SetIsFirebaseCloudMessagingRegistrationEnabled(bool enabled) { config.IsFirebaseCloudMessagingRegistrationEnabled = enabled; return this; }

            public BrazeConfig Build() => config;
        }
    }

    [Register("com/braze/configuration/BrazeConfigurationProvider", DoNotGenerateAcw = true)]
    public class BrazeConfigurationProvider : Java.Lang.Object
    {
        public BrazeConfigurationProvider(Context context) { Context = context; }

        public Context Context { get; }

        /// <summary>The app's "icon" drawable, as the SDK's default small icon.</summary>
        public int SmallNotificationIconResourceId => Context.Resources.GetIdentifier("icon", "drawable", Context.PackageName);
    }
}

namespace Com.Braze.Models.Push
{
    [Register("com/braze/models/push/BrazeNotificationPayload", DoNotGenerateAcw = true)]
    public class BrazeNotificationPayload : Java.Lang.Object
    {
        public BrazeNotificationPayload(Bundle notificationExtras, Bundle brazeExtras, Context context, BrazeConfigurationProvider configurationProvider)
        {
            NotificationExtras = notificationExtras;
            BrazeExtras = brazeExtras;
            Context = context;
            ConfigurationProvider = configurationProvider;
        }

        public Bundle NotificationExtras { get; }
        public Bundle BrazeExtras { get; }
        public Context Context { get; }
        public BrazeConfigurationProvider ConfigurationProvider { get; }
        public string TitleText => NotificationExtras?.GetString("t");
        public string ContentText => NotificationExtras?.GetString("a");
    }
}

namespace Com.Braze.Enums
{
    public enum BrazeViewBounds
    {
        NoBounds,
        NotificationExpandedImage
    }
}

namespace Com.Braze.Images
{
    [Register("com/braze/images/DefaultBrazeImageLoader", DoNotGenerateAcw = true)]
    public class DefaultBrazeImageLoader : Java.Lang.Object
    {
        public DefaultBrazeImageLoader(Context context) { }

        /// <summary>The image at the address, or null when it can't be fetched or decoded.</summary>
        public Bitmap GetBitmapFromUrl(Context context, string imageUrl, Enums.BrazeViewBounds viewBounds)
        {
            try
            {
                using var client = new HttpClient();
                using var stream = new System.IO.MemoryStream(client.GetByteArrayAsync(imageUrl).GetAwaiter().GetResult());
                return BitmapFactory.DecodeStream(stream);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}

namespace Com.Braze.Push
{
    [Register("com/braze/push/BrazeNotificationUtils", DoNotGenerateAcw = true)]
    public static class BrazeNotificationUtils
    {
        public const string NotificationOpenedAction = "com.braze.push.intent.NOTIFICATION_OPENED";

        public static void SetSmallIcon(BrazeConfigurationProvider configProvider, NotificationCompat.Builder builder)
            => builder.SetSmallIcon(configProvider.SmallNotificationIconResourceId);

        public static void SetTitleIfPresent(NotificationCompat.Builder builder, BrazeNotificationPayload payload)
        {
            if (!string.IsNullOrEmpty(payload.TitleText))
                builder.SetContentTitle(payload.TitleText);
        }

        public static void SetContentIfPresent(NotificationCompat.Builder builder, BrazeNotificationPayload payload)
        {
            if (!string.IsNullOrEmpty(payload.ContentText))
                builder.SetContentText(payload.ContentText);
        }

        public static void SetTickerIfPresent(NotificationCompat.Builder builder, BrazeNotificationPayload payload)
        {
            if (!string.IsNullOrEmpty(payload.TitleText))
                builder.SetTicker(payload.TitleText);
        }

        /// <summary>Opening the notification broadcasts the opened action with the push's extras to the app.</summary>
        public static void SetContentIntentIfPresent(Context context, NotificationCompat.Builder builder, Bundle notificationExtras)
        {
            var intent = new Intent(NotificationOpenedAction);
            if (notificationExtras != null)
                intent.PutExtras(notificationExtras);
            builder.SetContentIntent(PendingIntent.GetBroadcast(context, 0, intent, PendingIntentFlags.UpdateCurrent));
        }

        /// <summary>The host plays no notification sounds.</summary>
        public static void SetSoundIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }

        /// <summary>The stand-in shade shows no summary, priority, accent colour, category, visibility or public version.</summary>
        public static void SetSummaryTextIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
        public static void SetPriorityIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
        public static void SetAccentColorIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
        public static void SetCategoryIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
        public static void SetVisibilityIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
        public static void SetPublicVersionIfPresentAndSupported(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }

        /// <summary>An opened push goes to its "uri" link; without one the app, opened with it, stays as it is.</summary>
        public static void RouteUserWithNotificationOpenedIntent(Context context, Intent intent)
        {
            var uri = intent.Extras?.GetString("uri");
            if (!string.IsNullOrEmpty(uri))
                context.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(uri)));
        }
    }

    [Register("com/braze/push/BrazeNotificationActionUtils", DoNotGenerateAcw = true)]
    public static class BrazeNotificationActionUtils
    {
        /// <summary>The stand-in shade shows no action buttons.</summary>
        public static void AddNotificationActions(NotificationCompat.Builder builder, BrazeNotificationPayload payload) { }
    }
}
