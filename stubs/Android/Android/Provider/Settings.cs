// Stand-in for Android.Provider.Settings: the secure, global and system settings tables, read
// from the stand-in device's content resolver.
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        /// <summary>
        /// All three tables read this one map, so a name answers in each; Android keeps the tables
        /// apart.
        /// </summary>
        static string Read(ContentResolver resolver, string name) => resolver.Settings.TryGetValue(name, out var value) ? value : null;

        public static class Secure
        {
            public const string AndroidId = "android_id";
            public static string GetString(ContentResolver resolver, string name) => Read(resolver, name);
        }

        public static class Global
        {
            public const string DeviceName = "device_name";
            public static string GetString(ContentResolver resolver, string name) => Read(resolver, name);
        }

        public static class System
        {
            public static Android.Net.Uri ContentUri { get; } = Android.Net.Uri.Parse("content://settings/system");
            public static string GetString(ContentResolver resolver, string name) => Read(resolver, name);
        }
    }
}
