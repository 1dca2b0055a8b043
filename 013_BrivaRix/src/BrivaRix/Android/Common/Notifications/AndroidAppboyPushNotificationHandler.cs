/*
 * Builds the Android notification for each incoming Braze push payload. When IsEnabled is true,
 * CreateNotification increments the badge and builds a notification. Otherwise nothing is built,
 * and a non-empty "uri" extra is raised through NotificationReceivedInForeground so a subscriber
 * can route the deep link. Building applies the Braze base settings and then takes one of two
 * paths. If a background or big image URL is present, it uses custom RemoteViews; if not, it
 * builds a big-text notification with an optional large icon. Images are downloaded through the
 * Braze image loader and shrunk to fit 600x400. Layout and view IDs are looked up by name in the
 * app package at run time.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using AndroidX.Core.App;
using Slots.Android.Common.Badges;
using Slots.Common.DeepLinks;
using DeepLinkData = Slots.Common.DeepLinks.DeepLinkData;

namespace BrivaRix.Android.Common.Notifications
{
    internal class AppboyCustomFieldConstants
    {
        /// <summary>
        /// Key in the Braze extras that holds the background image URL for the collapsed custom
        /// view.
        /// </summary>
        public const string AppboyCustomNotificationBackground = "ab_sbg";
    }

    /// <summary>
    /// Resource names resolved with GetIdentifier, so the app's custom layouts must define views
    /// with these IDs.
    /// </summary>
    internal class NotificationLayoutIdConstans
    {
        public const string CustomNotificationLayout = "custom_notification";
        public const string CustomNotificationLayoutBig = "custom_notification_big";
        public const string TitleViewId = "title";
        public const string AppIconViewId = "app_icon";
        public const string MessageViewId = "message";
        public const string BackgroundViewId = "background";
        /// <summary>
        /// Bounding box, in pixels, that RescaleImage fits every downloaded image into.
        /// </summary>
        public const int MaxWidthBanner = 600;
        public const int MaxHeightBanner = 400;
    }
}

namespace BrivaRix.Android.Common.Notifications.Remote
{
    public class AndroidAppboyPushNotificationHandler : Java.Lang.Object, Com.Braze.IBrazeNotificationFactory
    {
        protected static readonly XLog.Logger Log = XLog.LogManager.Default.GetLogger(nameof(AndroidAppboyPushNotificationHandler));

        /// <summary>
        /// Starts true. AndroidAppboyPushNotificationService sets it to false on init and on
        /// resume, and to the OS setting on pause and close.
        /// </summary>
        private bool _isEnabled = true;

        /// <summary>
        /// Raised only on the disabled path, and only when the payload's notification extras carry
        /// a non-empty "uri".
        /// </summary>
        public event Action<DeepLinkData> NotificationReceivedInForeground;

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                _isEnabled = value;
                Log.Info($"{nameof(IsEnabled)} = {_isEnabled}");
            }
        }

        public Notification CreateNotification(Com.Braze.Models.Push.BrazeNotificationPayload payload)
        {
            if (payload == null)
            {
                // No payload means no Notification object is produced.
                return null;
            }

            if (_isEnabled)
            {
                Log.Info("Create and show Appboy notification.");
                // The badge is incremented only on the enabled path, before the notification is
                // built.
                BadgeService.GetInstance(payload.Context).IncrementBadgeCount();

                return CreateCustomNotification(payload, payload.ConfigurationProvider, payload.Context, payload.NotificationExtras, payload.BrazeExtras);
            }

            Log.Info("Notifications disabled. Do not show Appboy notification.");

            // The key is checked before it is read; an empty value raises no event.
            if (payload.NotificationExtras != null && payload.NotificationExtras.ContainsKey("uri"))
            {
                var uri = payload.NotificationExtras.GetString("uri");
                if (!string.IsNullOrEmpty(uri))
                {
                    // The link is tagged as coming from a notification and as an internal link.
                    NotificationReceivedInForeground?.Invoke(new DeepLinkData(uri, DeepLinkSources.Notification, LinkType.Internal));
                }
            }

            return null;
        }

        /// <summary>
        /// This overload only logs and returns null, so notifications are built only through the
        /// payload overload.
        /// </summary>
        public Notification CreateNotification(Com.Braze.Configuration.BrazeConfigurationProvider configProvider, Context context, Bundle notificationExtras, Bundle appboyExtras)
        {
            Log.Error("Deprecated CreateNotification method was called");
            return null;
        }

        private Notification CreateCustomNotification(Com.Braze.Models.Push.BrazeNotificationPayload payload, Com.Braze.Configuration.BrazeConfigurationProvider configProvider, Context context, Bundle notificationExtras, Bundle appboyExtras)
        {
            // The default channel's ID is passed to the builder, but the next lines replace it
            // with the fixed ID that AndroidAppboyPushNotificationService creates on API 26 and
            // above.
            var channel = ZALVETIA.Android.Common.Notifications.Remote.Appboy.AppboyNotificationChannelProvider.GetDefaultChannel(context);
            var notificationBuilder = new NotificationCompat.Builder(context, channel?.Id);
            notificationBuilder.SetAutoCancel(true);
            notificationBuilder.SetChannelId("com_appboy_default_notification_channel");

            // This small icon comes from the Braze configuration. The no-image path may replace it
            // with the app's own icon.
            Com.Braze.Push.BrazeNotificationUtils.SetSmallIcon(configProvider, notificationBuilder);
            // Title, content, ticker, intent and sound are applied before the version check, so
            // they are set even on the path that returns null.
            SetBaseNotificationConfigAPI11(payload, context, notificationBuilder, notificationExtras);
            // AppVersionLessAPI16 is true only for levels 11 to 15. SdkInt 15 returns null and
            // shows nothing, while 10 and 16 both continue to the full build.
            if (AppVersionLessAPI16(Build.VERSION.SdkInt))
            {
                return null;
            }

            SetBaseNotificationConfigAPI18(payload, notificationBuilder);
            return GetCustomizableNotification(context, notificationExtras, appboyExtras, notificationBuilder);
        }

        private bool AppVersionLessAPI16(BuildVersionCodes version)
        {
            var apiLevel = (int)version;
            return apiLevel >= 11 && apiLevel < 16;
        }

        private Notification GetCustomizableNotification(
            Context context,
            Bundle notificationExtras,
            Bundle appboyExtras,
            NotificationCompat.Builder notificationBuilder)
        {
            // Both URLs are read from the Braze extras: the background from "ab_sbg" and the big
            // image from "appboy_image_url". A missing key or empty value yields null.
            var backgroundImage = GetImageByType(context, appboyExtras, AppboyCustomFieldConstants.AppboyCustomNotificationBackground);
            var bigNotificationImage = GetImageByType(context, appboyExtras, "appboy_image_url");
            if (backgroundImage != null || bigNotificationImage != null)
            {
                // The collapsed view uses the standard layout with title, message and background
                // image.
                notificationBuilder.SetCustomContentView(GetStandardNotificationView(context, notificationExtras, appboyExtras));
                if (bigNotificationImage != null)
                {
                    // The expanded view exists only when a big image URL resolved. It uses the big
                    // layout and shows the title without the message.
                    notificationBuilder.SetCustomBigContentView(GetContentView(context, notificationExtras, bigNotificationImage, NotificationLayoutIdConstans.CustomNotificationLayoutBig));
                }
            }
            else
            {
                // With neither image present, the stock notification style is used instead of
                // custom views.
                CreateCustomizableNotificationWithoutBackground(context, notificationExtras, notificationBuilder);
            }

            // Set just before Build on both paths, so only the vibrate default applies.
            notificationBuilder.SetDefaults((int)NotificationDefaults.Vibrate);
            return notificationBuilder.Build();
        }

        private void CreateCustomizableNotificationWithoutBackground(Context context, Bundle notificationExtras, NotificationCompat.Builder notificationBuilder)
        {
            // The large icon URL is read from the notification extras under "ab_li" and is
            // rescaled like the other images.
            var largeIcon = GetImageByType(context, notificationExtras, "ab_li");
            if (largeIcon != null)
            {
                notificationBuilder.SetLargeIcon(largeIcon);
            }

            // Level 21 and above use the "icon_white" drawable; lower levels use "icon".
            var iconResourceTag = "icon";
            if ((int)Build.VERSION.SdkInt >= 21)
            {
                iconResourceTag = "icon_white";
            }

            var iconIdentifier = context.Resources.GetIdentifier(iconResourceTag, "drawable", context.PackageName);
            // GetIdentifier returns 0 when the drawable is missing, and the Braze-configured small
            // icon then stays in place.
            if (iconIdentifier > 0)
            {
                notificationBuilder.SetSmallIcon(iconIdentifier);
            }

            // The message text "a" is used both as the big-text body and as the collapsed text. A
            // missing value gives an empty string, never null.
            var contentText = GetDataFromField(notificationExtras, "a");
            notificationBuilder.SetStyle(new NotificationCompat.BigTextStyle()
                    .BigText(contentText));
            notificationBuilder.SetContentText(contentText);
        }

        /// <summary>
        /// Returns null when the bundle is null, the key is missing or the URL is empty; otherwise
        /// it downloads and rescales. Callers pass either the Braze extras or the notification
        /// extras here.
        /// </summary>
        private Bitmap GetImageByType(Context context, Bundle appboyExtras, string fieldName)
        {
            if (appboyExtras == null || !appboyExtras.ContainsKey(fieldName))
            {
                return null;
            }

            var backgroundUrl = appboyExtras.GetString(fieldName);
            if (string.IsNullOrEmpty(backgroundUrl))
            {
                return null;
            }

            // NoBounds fetches the image at full size; RescaleImage then reduces it.
            var bitmap = new Com.Braze.Images.DefaultBrazeImageLoader(context).GetBitmapFromUrl(context, backgroundUrl, Com.Braze.Enums.BrazeViewBounds.NoBounds);
            return RescaleImage(bitmap);
        }

        /// <summary>
        /// Never returns null: a null bundle, missing key or empty value all give string.Empty.
        /// </summary>
        private string GetDataFromField(Bundle notificationExtras, string fieldName)
        {
            if (notificationExtras == null || !notificationExtras.ContainsKey(fieldName))
            {
                return string.Empty;
            }

            var valueString = notificationExtras.GetString(fieldName);
            return !string.IsNullOrEmpty(valueString) ? valueString : string.Empty;
        }

        private RemoteViews GetStandardNotificationView(Context context, Bundle notificationExtras, Bundle appboyExtras)
        {
            var backgroundImage = GetImageByType(context, appboyExtras, "ab_sbg");
            // The standard view is the only content view built with withDescription set, so only
            // it shows the message.
            return GetContentView(context, notificationExtras, backgroundImage, NotificationLayoutIdConstans.CustomNotificationLayout, true);
        }

        /// <summary>
        /// Builds a RemoteViews from the named layout. The title is set from field "t", the message
        /// from "a" only when withDescription is true, and the background only when an image is
        /// given. The app icon view is replaced by the "ab_li" image when present, and that image
        /// is fetched again on each call.
        /// </summary>
        private RemoteViews GetContentView(Context context, Bundle notificationExtras, Bitmap image, string layoutName, bool withDescription = false)
        {
            var layoutResoureId = context.Resources.GetIdentifier(layoutName, "layout", context.PackageName);
            var titleResourceId = context.Resources.GetIdentifier(NotificationLayoutIdConstans.TitleViewId, "id", context.PackageName);
            var iconResourceId = context.Resources.GetIdentifier(NotificationLayoutIdConstans.AppIconViewId, "id", context.PackageName);

            var notificationView = new RemoteViews(context.PackageName, layoutResoureId);
            notificationView.SetTextViewText(titleResourceId, GetDataFromField(notificationExtras, "t"));
            if (withDescription)
            {
                var contentResourceId = context.Resources.GetIdentifier(NotificationLayoutIdConstans.MessageViewId, "id", context.PackageName);
                notificationView.SetTextViewText(contentResourceId, GetDataFromField(notificationExtras, "a"));
            }

            if (image != null)
            {
                var backgroudResourceId = context.Resources.GetIdentifier(NotificationLayoutIdConstans.BackgroundViewId, "id", context.PackageName);
                notificationView.SetImageViewBitmap(backgroudResourceId, image);
            }

            var customLogoIcon = GetImageByType(context, notificationExtras, "ab_li");
            if (customLogoIcon != null)
            {
                Log.Info("Setup custom logo");
                notificationView.SetImageViewBitmap(iconResourceId, customLogoIcon);
            }

            return notificationView;
        }

        /// <summary>
        /// Images within 600x400 are returned unchanged. Larger ones are scaled to fit inside the
        /// box while keeping their aspect ratio.
        /// </summary>
        private Bitmap RescaleImage(Bitmap imageBitmap)
        {
            if (imageBitmap == null)
            {
                return null;
            }

            var maxWidth = NotificationLayoutIdConstans.MaxWidthBanner;
            var maxHeight = NotificationLayoutIdConstans.MaxHeightBanner;
            var imageWidth = imageBitmap.Width;
            var imageHeight = imageBitmap.Height;
            if (imageWidth <= maxWidth && imageHeight <= maxHeight)
            {
                return imageBitmap;
            }

            // The ratio is width over height. For 1200x600 it is 2.0, so the height becomes 600 /
            // 2 = 300 and the result is 600x300.
            var scale = (float)imageWidth / imageHeight;
            var widthToSet = maxWidth;
            var heightToSet = maxHeight;
            if (imageWidth > imageHeight)
            {
                heightToSet = (int)(maxWidth / scale);
                // Wide but tall images overflow the height. For 1000x900 the ratio is about 1.11,
                // giving a height of 540, which exceeds 400. The height is clamped to 400 and the
                // width becomes about 444.
                if (heightToSet > maxHeight)
                {
                    heightToSet = maxHeight;
                    widthToSet = (int)(maxHeight * scale);
                }
            }
            else
            {
                // Square and portrait images fit to the height first. For 500x1000 the ratio is
                // 0.5, giving 200x400. For 800x800 the result is 400x400.
                widthToSet = (int)(maxHeight * scale);
                if (widthToSet > maxWidth)
                {
                    widthToSet = maxWidth;
                    heightToSet = (int)(maxWidth / scale);
                }
            }

            // A filter value of false scales without bilinear filtering.
            return Bitmap.CreateScaledBitmap(imageBitmap, widthToSet, heightToSet, false);
        }

        private void SetBaseNotificationConfigAPI11(Com.Braze.Models.Push.BrazeNotificationPayload payload, Context context,
            NotificationCompat.Builder notificationBuilder, Bundle notificationExtras)
        {
            Com.Braze.Push.BrazeNotificationUtils.SetTitleIfPresent(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetContentIfPresent(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetTickerIfPresent(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetContentIntentIfPresent(context, notificationBuilder, notificationExtras);
            Com.Braze.Push.BrazeNotificationUtils.SetSoundIfPresentAndSupported(notificationBuilder, payload);
        }

        /// <summary>
        /// Summary, priority, actions, accent colour, category, visibility and public version are
        /// applied only after the API 11 to 15 cutoff has passed.
        /// </summary>
        private void SetBaseNotificationConfigAPI18(Com.Braze.Models.Push.BrazeNotificationPayload payload,
            NotificationCompat.Builder notificationBuilder)
        {
            Com.Braze.Push.BrazeNotificationUtils.SetSummaryTextIfPresentAndSupported(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetPriorityIfPresentAndSupported(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationActionUtils.AddNotificationActions(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetAccentColorIfPresentAndSupported(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetCategoryIfPresentAndSupported(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetVisibilityIfPresentAndSupported(notificationBuilder, payload);
            Com.Braze.Push.BrazeNotificationUtils.SetPublicVersionIfPresentAndSupported(notificationBuilder, payload);
        }
    }
}
