// Stand-in for Android.App's notifications and Android.Widget.RemoteViews: the stand-in device's
// notification shade keeps each posted notification by id (its builder's fields as the shade
// would show them) until it is cancelled; channels are kept by id as created, a later create of
// an id leaving it unchanged as the system does.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;

namespace Android.App
{
    [Flags]
    public enum NotificationDefaults
    {
        All = -1,
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
    }

    [Flags]
    public enum NotificationFlags
    {
        AutoCancel = 16,
    }

    public enum NotificationImportance
    {
        None = 0,
        Min = 1,
        Low = 2,
        Default = 3,
        High = 4,
        Max = 5,
    }

    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    [Register("android/app/Notification", DoNotGenerateAcw = true)]
    public class Notification : Java.Lang.Object
    {
        public Notification() { }
        public Notification(int icon, string tickerText) { Icon = icon; TickerText = tickerText; }

        public int Icon { get; set; }
        public string TickerText { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public string ChannelId { get; set; }
        public PendingIntent ContentIntent { get; set; }
        public NotificationFlags Flags { get; set; }
        public NotificationDefaults Defaults { get; set; }
        public RemoteViews ContentView { get; set; }
        public RemoteViews BigContentView { get; set; }
        public Bitmap LargeIcon { get; set; }
        public Style NotificationStyle { get; set; }

        public void SetLatestEventInfo(Context context, string contentTitle, string contentText, PendingIntent contentIntent)
        {
            Title = contentTitle;
            Text = contentText;
            ContentIntent = contentIntent;
        }

        [Register("android/app/Notification$Style", DoNotGenerateAcw = true)]
        public abstract class Style : Java.Lang.Object
        {
        }

        [Register("android/app/Notification$BigTextStyle", DoNotGenerateAcw = true)]
        public class BigTextStyle : Style
        {
            public string BigContentTitle { get; private set; }
            public string Text { get; private set; }

            public BigTextStyle SetBigContentTitle(string title) { BigContentTitle = title; return this; }
            public BigTextStyle BigText(string cs) { Text = cs; return this; }
        }

        [Register("android/app/Notification$DecoratedCustomViewStyle", DoNotGenerateAcw = true)]
        public class DecoratedCustomViewStyle : Style
        {
        }

        [Register("android/app/Notification$Builder", DoNotGenerateAcw = true)]
        public class Builder : Java.Lang.Object
        {
            readonly Notification notification = new Notification();

            public Builder(Context context) { }
            public Builder(Context context, string channelId) { notification.ChannelId = channelId; }

            public Builder SetSmallIcon(int icon) { notification.Icon = icon; return this; }
            public Builder SetContentTitle(string title) { notification.Title = title; return this; }
            public Builder SetContentText(string text) { notification.Text = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { notification.ContentIntent = intent; return this; }
            public Builder SetDefaults(NotificationDefaults defaults) { notification.Defaults = defaults; return this; }
            public Builder SetStyle(Style style) { notification.NotificationStyle = style; return this; }
            public Builder SetChannelId(string channelId) { notification.ChannelId = channelId; return this; }
            public Builder SetCustomContentView(RemoteViews views) { notification.ContentView = views; return this; }
            public Builder SetCustomBigContentView(RemoteViews views) { notification.BigContentView = views; return this; }
            public Builder SetTicker(string tickerText) { notification.TickerText = tickerText; return this; }
            public Builder SetLargeIcon(Bitmap icon) { notification.LargeIcon = icon; return this; }

            public Builder SetAutoCancel(bool autoCancel)
            {
                notification.Flags = autoCancel ? notification.Flags | NotificationFlags.AutoCancel : notification.Flags & ~NotificationFlags.AutoCancel;
                return this;
            }

            public Notification Build() => notification;
        }
    }

    [Register("android/app/NotificationChannel", DoNotGenerateAcw = true)]
    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
            Name = name;
            Importance = importance;
        }

        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
        public string Description { get; set; }
        public int LightColor { get; set; }
        public NotificationVisibility LockscreenVisibility { get; set; }
        public bool ShouldShowLights { get; private set; }
        public bool ShouldVibrate { get; private set; }
        public long[] VibrationPattern { get; private set; }

        public void EnableLights(bool lights) => ShouldShowLights = lights;
        public void EnableVibration(bool vibration) => ShouldVibrate = vibration;
        /// <summary>
        /// An empty pattern turns vibration on in this stub, whereas Android's setVibrationPattern
        /// enables vibration only for a pattern that is not null and has at least one entry.
        /// </summary>
        public void SetVibrationPattern(long[] pattern) { VibrationPattern = pattern; ShouldVibrate = pattern != null; }
    }

    [Register("android/app/NotificationManager", DoNotGenerateAcw = true)]
    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Device = new NotificationManager();
        readonly ConcurrentDictionary<string, NotificationChannel> channels = new ConcurrentDictionary<string, NotificationChannel>();
        readonly ConcurrentDictionary<int, Notification> shown = new ConcurrentDictionary<int, Notification>();

        /// <summary>The notifications the shade shows now, by id.</summary>
        public IReadOnlyDictionary<int, Notification> ActiveNotifications => new Dictionary<int, Notification>(shown);

        public NotificationChannel GetNotificationChannel(string channelId) => channels.TryGetValue(channelId, out var channel) ? channel : null;
        /// <summary>
        /// A later create of a known id keeps the first channel untouched in this stub, whereas
        /// Android updates an existing channel's name and description, and may lower its importance
        /// if the user has not changed it.
        /// </summary>
        public void CreateNotificationChannel(NotificationChannel channel) => channels.TryAdd(channel.Id, channel);

        /// <summary>
        /// Any notification is kept here, whatever its icon or channel, whereas Android rejects one
        /// with no valid small icon by throwing, and from 8.0 does not show one whose channel was
        /// never created.
        /// </summary>
        public void Notify(int id, Notification notification) => shown[id] = notification;
        public void Cancel(int id) => shown.TryRemove(id, out _);
        public void CancelAll() => shown.Clear();
    }
}

namespace Android.Widget
{
    /// <summary>A layout shown in another process: the texts and images set on its views by id.</summary>
    [Register("android/widget/RemoteViews", DoNotGenerateAcw = true)]
    public class RemoteViews : Java.Lang.Object
    {
        public RemoteViews(string packageName, int layoutId)
        {
            PackageName = packageName;
            LayoutId = layoutId;
        }

        public string PackageName { get; }
        public int LayoutId { get; }
        public IDictionary<int, string> Texts { get; } = new Dictionary<int, string>();
        public IDictionary<int, Bitmap> Images { get; } = new Dictionary<int, Bitmap>();

        public void SetTextViewText(int viewId, string text) => Texts[viewId] = text;
        public void SetImageViewBitmap(int viewId, Bitmap bitmap) => Images[viewId] = bitmap;
    }
}
