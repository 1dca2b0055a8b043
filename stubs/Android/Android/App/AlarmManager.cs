// Stand-in for Android.App's AlarmManager and PendingIntent: an alarm sends its pending intent
// (a broadcast, or an activity start) at its wall-clock time, then again each interval if it
// repeats. Pending intents are equal when they are of one kind, request code and target class,
// as the system matches them; setting an alarm for an equal one replaces it, cancelling removes it.
using System;
using System.Collections.Generic;
using System.Threading;
using Android.Content;
using Android.Runtime;

namespace Android.App
{
    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 1073741824,
        NoCreate = 536870912,
        CancelCurrent = 268435456,
        UpdateCurrent = 134217728,
        Immutable = 67108864,
        Mutable = 33554432,
    }

    public enum AlarmType
    {
        RtcWakeup = 0,
        Rtc = 1,
        ElapsedRealtimeWakeup = 2,
        ElapsedRealtime = 3,
    }

    [Register("android/app/PendingIntent", DoNotGenerateAcw = true)]
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Context context;
        readonly bool broadcast;
        readonly int requestCode;

        PendingIntent(Context context, bool broadcast, int requestCode, Intent intent)
        {
            this.context = context;
            this.broadcast = broadcast;
            this.requestCode = requestCode;
            Intent = intent;
        }

        internal Intent Intent { get; }

        /// <summary>
        /// Both factories ignore the flags and give a new object on every call, unlike Android:
        /// there, NoCreate gives null when no equal pending intent exists, and UpdateCurrent or
        /// CancelCurrent change or drop the one that does.
        /// </summary>
        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, true, requestCode, intent);
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, false, requestCode, intent);

        public void Send()
        {
            if (broadcast)
                context.SendBroadcast(Intent);
            else
                context.StartActivity(Intent);
        }

        /// <summary>
        /// Only the kind, request code, target class and action are compared here, while the
        /// system's match also compares the intent's data, type and categories.
        /// </summary>
        public override bool Equals(object obj) => obj is PendingIntent other && other.broadcast == broadcast && other.requestCode == requestCode
            && other.Intent.ComponentType == Intent.ComponentType && other.Intent.ClassName == Intent.ClassName && other.Intent.Action == Intent.Action;
        public override int GetHashCode() => HashCode.Combine(broadcast, requestCode, Intent.ComponentType, Intent.Action);
    }

    [Register("android/app/AlarmManager", DoNotGenerateAcw = true)]
    public class AlarmManager : Java.Lang.Object
    {
        internal static readonly AlarmManager Device = new AlarmManager();
        readonly Dictionary<PendingIntent, Timer> alarms = new Dictionary<PendingIntent, Timer>();

        public void Set(AlarmType type, long triggerAtMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, Timeout.Infinite, operation);

        public void SetInexactRepeating(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation) => Schedule(type, triggerAtMillis, intervalMillis, operation);

        public void Cancel(PendingIntent operation)
        {
            lock (alarms) {
                if (alarms.Remove(operation, out var timer))
                    timer.Dispose();
            }
        }

        void Schedule(AlarmType type, long triggerAtMillis, long intervalMillis, PendingIntent operation)
        {
            var now = type == AlarmType.Rtc || type == AlarmType.RtcWakeup ? DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() : Environment.TickCount64;
            var due = Math.Max(0, triggerAtMillis - now);
            lock (alarms) {
                Cancel(operation);
                Timer timer = null;
                timer = new Timer(_ => {
                    if (intervalMillis == Timeout.Infinite)
                        lock (alarms) {
                            if (alarms.TryGetValue(operation, out var set) && set == timer)
                                alarms.Remove(operation);
                        }
                    operation.Send();
                });
                alarms[operation] = timer;
                timer.Change(due, intervalMillis);
            }
        }
    }
}
