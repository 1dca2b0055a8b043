// Stand-in for Android.OS's Environment, StatFs and Debug: the stand-in device's storage is the
// host's disk (the app's data under the host user's local application data; no removable card),
// and the app's memory is this process's.
using System;
using System.IO;
using Android.Runtime;

namespace Android.OS
{
    public static class Environment
    {
        public const string MediaMounted = "mounted";
        public const string MediaRemoved = "removed";

        public static Java.IO.File DataDirectory => new Java.IO.File(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create) is var data && data.Length > 0 ? data : Path.GetTempPath());
        public static string ExternalStorageState => MediaRemoved;
        public static Java.IO.File ExternalStorageDirectory => DataDirectory;
    }

    /// <summary>The space of the file system that holds a path.</summary>
    [Register("android/os/StatFs", DoNotGenerateAcw = true)]
    public class StatFs : Java.Lang.Object
    {
        const int Block = 4096;
        readonly DriveInfo drive;

        public StatFs(string path) { drive = new DriveInfo(Path.GetFullPath(path)); }

        public int BlockSize => Block;
        public int AvailableBlocks => (int)Math.Min(int.MaxValue, drive.AvailableFreeSpace / Block);
        public long AvailableBlocksLong => drive.AvailableFreeSpace / Block;
    }

    public static class Debug
    {
        /// <summary>The process's memory in kilobytes: its private working set as dirty pages.</summary>
        public static void GetMemoryInfo(MemoryInfo memoryInfo)
        {
            using (var process = System.Diagnostics.Process.GetCurrentProcess()) {
                memoryInfo.TotalPrivateDirty = (int)(process.PrivateMemorySize64 / 1024);
                memoryInfo.TotalPrivateClean = 0;
            }
        }

        [Register("android/os/Debug$MemoryInfo", DoNotGenerateAcw = true)]
        public class MemoryInfo : Java.Lang.Object
        {
            public int TotalPrivateDirty { get; set; }
            public int TotalPrivateClean { get; set; }
        }
    }
}

namespace Java.Util
{
    [Register("java/util/Date", DoNotGenerateAcw = true)]
    public class Date : Java.Lang.Object
    {
        public Date() { Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(); }
        public long Time { get; set; }
    }

    /// <summary>The host's local time zone.</summary>
    [Register("java/util/TimeZone", DoNotGenerateAcw = true)]
    public class TimeZone : Java.Lang.Object
    {
        readonly TimeZoneInfo zone;
        TimeZone(TimeZoneInfo zone) { this.zone = zone; }

        public static TimeZone Default => new TimeZone(TimeZoneInfo.Local);

        /// <summary>The offset from UTC at a time, in milliseconds.</summary>
        public int GetOffset(long date) => (int)zone.GetUtcOffset(DateTimeOffset.FromUnixTimeMilliseconds(date)).TotalMilliseconds;
    }
}

namespace Java.Lang
{
    public static class Math
    {
        public static long Min(long a, long b) => System.Math.Min(a, b);
        public static int Min(int a, int b) => System.Math.Min(a, b);
        public static long Max(long a, long b) => System.Math.Max(a, b);
        public static int Max(int a, int b) => System.Math.Max(a, b);
    }
}

namespace Android.Net.Wifi
{
    /// <summary>The stand-in device has no Wi-Fi radio of its own: no connection to report.</summary>
    [Register("android/net/wifi/WifiManager", DoNotGenerateAcw = true)]
    public class WifiManager : Java.Lang.Object
    {
        internal static readonly WifiManager Device = new WifiManager();
        public WifiInfo ConnectionInfo => null;
    }

    [Register("android/net/wifi/WifiInfo", DoNotGenerateAcw = true)]
    public class WifiInfo : Java.Lang.Object
    {
        public string MacAddress { get; set; }
    }
}
