// Stand-in for AndroidX.Core.App.NotificationCompat: the compatibility builder builds the platform's
// notification (Android.App.Notification.Builder) with the same fields.
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;

namespace AndroidX.Core.App
{
    [Register("androidx/core/app/NotificationCompat", DoNotGenerateAcw = true)]
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification.Builder builder;

            public Builder(Context context, string channelId) { builder = new Notification.Builder(context, channelId); }

            public Builder SetSmallIcon(int icon) { builder.SetSmallIcon(icon); return this; }
            public Builder SetLargeIcon(Bitmap icon) { builder.SetLargeIcon(icon); return this; }
            public Builder SetContentTitle(string title) { builder.SetContentTitle(title); return this; }
            public Builder SetContentText(string text) { builder.SetContentText(text); return this; }
            public Builder SetTicker(string tickerText) { builder.SetTicker(tickerText); return this; }
            public Builder SetContentIntent(PendingIntent intent) { builder.SetContentIntent(intent); return this; }
            public Builder SetDefaults(int defaults) { builder.SetDefaults((NotificationDefaults)defaults); return this; }
            /// <summary>
            /// A null style throws here when Platform is read, while AndroidX's builder accepts
            /// null and simply clears the style.
            /// </summary>
            public Builder SetStyle(Style style) { builder.SetStyle(style.Platform); return this; }
            public Builder SetChannelId(string channelId) { builder.SetChannelId(channelId); return this; }
            public Builder SetAutoCancel(bool autoCancel) { builder.SetAutoCancel(autoCancel); return this; }
            public Builder SetCustomContentView(RemoteViews views) { builder.SetCustomContentView(views); return this; }
            public Builder SetCustomBigContentView(RemoteViews views) { builder.SetCustomBigContentView(views); return this; }
            public Notification Build() => builder.Build();
        }

        public abstract class Style : Java.Lang.Object
        {
            internal abstract Notification.Style Platform { get; }
        }

        public class BigTextStyle : Style
        {
            readonly Notification.BigTextStyle style = new Notification.BigTextStyle();

            internal override Notification.Style Platform => style;

            public BigTextStyle BigText(string text) { style.BigText(text); return this; }
        }
    }
}
