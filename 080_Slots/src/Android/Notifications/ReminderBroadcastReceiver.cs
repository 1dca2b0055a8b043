/*
 * Receives the reminder alarm broadcast, rebuilds the local notification message from its extras
 * and posts a notification that opens the package's notification activity with the same message.
 * Nothing is shown when the message has no texts or the stored NotificationsEnabled setting is
 * off. The shown text rotates through the message's texts, and the last index is kept in settings
 * storage between broadcasts. Custom layouts come from cached image files or drawable resources.
 * Each post also increments the launcher badge count.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Widget;
using Slots.Android.Common.Badges;
using Slots.Common.Notifications.Local;
using static Evtero.Ext.EnumExtensions;
using Console = System.Console;
using Exception = System.Exception;
using Notification = Android.App.Notification;

namespace Slots.Android.Notifications
{
	[BroadcastReceiver]
	public sealed class ReminderBroadcastReceiver : BroadcastReceiver
	{
		private readonly LocalNotificationMessageIndexProvider _indexProvider = new LocalNotificationMessageIndexProvider();
		private const string PrevMessageIndex = "PrevMessageIndexLocalNotification";

		public override void OnReceive(Context context, Intent intent)
		{
			// If the extras lack the message key, the texts come back as an empty array and the
			// method stops here.
			var message = intent.Extras.ToNotificationMessage();
			if (message == null || message.Messages.Length == 0)
			{
				return;
			}
			
			var settingsStorage = SettingsStorage.GetStorage(context);
			if (!settingsStorage.Get("NotificationsEnabled", false))
			{
				return;
			}

			var intentLocalNotification = new Intent();
			intentLocalNotification.SetClassName(context, NotificationConstants.GetNotificationIntentClass(context));
			intentLocalNotification.PutExtras(message.ToBundle());

			// From Lollipop onward the white icon drawable is looked up, otherwise "icon".
			// GetIdentifier gives 0 when the name is not found.
			const string icon = "icon";
			// for android 5.0 +
			
			var iconId = context.Resources.GetIdentifier(
				Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop ? "icon_white" : icon, 
				"drawable",
				context.PackageName);

			var flags = Build.VERSION.SdkInt >= BuildVersionCodes.R
				? PendingIntentFlags.Immutable | PendingIntentFlags.UpdateCurrent
				: PendingIntentFlags.UpdateCurrent;
			
			// Request code 0 with the same target means every reminder shares one pending intent.
			// Each post replaces its extras with the newest message.
			var pendingIntent = PendingIntent.GetActivity(context, 0, intentLocalNotification, flags);
			var notificationManager =
				(NotificationManager) context.GetSystemService(Context.NotificationService);

			var currentMessageText = GetCurrentMessageText(settingsStorage, message);

			var builder = new Notification.Builder(context)
				.SetSmallIcon(iconId)
				.SetContentIntent(pendingIntent)
				.SetDefaults(NotificationDefaults.Sound | NotificationDefaults.Vibrate)
				.SetContentText(currentMessageText)
				.SetStyle(GetNotificationStyle(message, currentMessageText))
				.SetAutoCancel(true);

			if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				var channelId = context.PackageName; // The id of the channel.
				// The channel id is the package name. The channel is created only on the first
				// post where it does not exist yet.
				var channel = notificationManager.GetNotificationChannel(channelId);

				if (channel == null)
				{
					channel = new NotificationChannel(channelId, "Lantavex Casino",
						NotificationImportance.High);
					channel.EnableVibration(true);
					channel.EnableLights(true);
					channel.LockscreenVisibility = NotificationVisibility.Public;
					notificationManager.CreateNotificationChannel(channel);
				}

				channel.Dispose();

				builder.SetChannelId(channelId);
			}


			// A dynamic message gets custom content views built from cached images. From N onward
			// it also gets the decorated custom style with an empty title, which replaces the big
			// text style set above.
			if (message.HasCustomDynamicMessage)
			{
				CreateCustomNotification(builder, message, context);
				if (Build.VERSION.SdkInt >= BuildVersionCodes.N)
				{
					builder.SetStyle(new Notification.DecoratedCustomViewStyle())
						.SetContentTitle(string.Empty);
				}
			}
			else
			{
			    builder.SetContentTitle(message.Title);
			}
			
			var notification = builder.Build();

			// The drawable-based big view is used only when the size is not Hide, there is no
			// collapsed image name and the SDK is O or later.
			if (message.CustomMessageSize != CustomMessageSize.Hide &&
			    string.IsNullOrEmpty(message.CustomMessageDynamicCollapsedName) &&
			    Build.VERSION.SdkInt >= BuildVersionCodes.O)
			{
				SetCustomizableNotification(context, notification, message);
			}

			BadgeService.GetInstance(context).IncrementBadgeCount();
			// The id is the current ticks cast to int, so each post normally gets a new id and
			// earlier reminders stay in the shade.
			notificationManager.Notify((int)DateTime.Now.Ticks, notification);
		}

		public void CreateCustomNotification(Notification.Builder builder, LocalNotificationMessage message, Context context)
		{
			try
			{
				// A failure reading or decoding either file is logged and leaves the builder
				// without custom views. Vibration-only defaults are set either way, which drops
				// the sound default set earlier.
				var bigBitmap = GetImageStreamFromCahce(message.CustomMessageDynamicName);
				var smallBitmap = GetImageStreamFromCahce(message.CustomMessageDynamicCollapsedName);
				builder.SetCustomContentView(GetContentView(context,
						smallBitmap, CustomMessageSize.Small.String(), false));
			    builder.SetCustomBigContentView(GetContentView(context,
				    bigBitmap, CustomMessageSize.Big.String(), false));
			}
			catch (Exception e)
			{
				Log.Error("notifImage", e.ToString());
			}

			builder.SetDefaults(NotificationDefaults.Vibrate);
		}
		

		private string GetCurrentMessageText(SettingsStorage settingsStorage, LocalNotificationMessage message)
		{
			// -1 means no index stored yet. Whatever index the provider returns is saved before
			// use, so the next broadcast continues from it.
			var prevMessageIndex = settingsStorage.Get(PrevMessageIndex, -1);
			var newMessageIndex = _indexProvider.GetNextIndex(message, prevMessageIndex);
			settingsStorage.Put(PrevMessageIndex, newMessageIndex);
			
			return message.Messages[newMessageIndex];
		}

		private Notification.Style GetNotificationStyle(LocalNotificationMessage message, string currentMessageText)
		{
			var notificationStyle = new Notification.BigTextStyle();
			notificationStyle.SetBigContentTitle(message.Title).BigText(currentMessageText);
			
			return notificationStyle;
		}

		private Bitmap GetImageStreamFromCahce(string imageId)
		{
			// The image id is used as a file path. A missing file throws, and
			// CreateCustomNotification catches it.
			using (var imageStream = File.Open(imageId, FileMode.Open))
			{
				return BitmapFactory.DecodeStream(imageStream);
			}
		}

		private void SetCustomizableNotification(Context context, Notification notification, LocalNotificationMessage message)
		{
			var resourceId = context.Resources.GetIdentifier(message.CustomMessageContentName, "drawable", context.PackageName);
			notification.BigContentView = GetContentView(context,
				BitmapFactory.DecodeResource(context.Resources, resourceId), message.CustomMessageSize.String());
			notification.Defaults |= NotificationDefaults.Vibrate;
		}

		private RemoteViews GetContentView(Context context, Bitmap image, string layoutName, bool withTitle = true)
		{
			// The layout is resolved by name. When withTitle is false, the view with id "title" is
			// cleared. A null bitmap leaves the "background" view as the layout defines it.
			var smallContentViewLayoutId = context.Resources.GetIdentifier(layoutName, "layout", context.PackageName);
			var customNotificationView = new RemoteViews(context.PackageName, smallContentViewLayoutId);

			var titleResId = context.Resources.GetIdentifier("title", "id", context.PackageName);
			if (!withTitle)
			{
				customNotificationView.SetTextViewText(titleResId, string.Empty);
			}

			if (image != null)
			{
				var backgroundResId = context.Resources.GetIdentifier("background", "id", context.PackageName);
				customNotificationView.SetImageViewBitmap(backgroundResId, image);
			}

			return customNotificationView;
		}
	}
}
