/*
 * Supplies device, OS, storage, memory, network and identity facts for an Android activity, mostly
 * by querying system services and build constants on each access. Platform name and client types
 * are left to subclasses, while advertising id and limited tracking are virtual with empty
 * defaults. Package info is read once in the constructor and reused for version values. The
 * activity manager is looked up lazily and cached. Model and total memory come from the injected
 * device-info object.
 */
namespace BrivaRix.Android
{
    using global::Android.App;
    using global::Android.Content;
    using global::Android.OS;
    using global::Android.Provider;
    using global::Android.Telephony;
    using global::Android.Views;
    using global::Android.Net.Wifi;
    using Evtero.Device;
    using Slots.Common.DeviceInfo;
    using global::Java.Util;
    using Slots.Common;
    using System;
    using global::Android.Content.PM;
    using global::Java.Security;
    using Math = global::Java.Lang.Math;

    public abstract class AndroidDeviceInfoBase : Slots.Common.DeviceInfo.IDeviceInfo
    {
        private readonly Activity _activity;
        private readonly Evtero.Device.IDeviceInfo _deviceInfo;
        /// <summary>
        /// Filled on first use by the ActivityManager property.
        /// </summary>
        private ActivityManager _activityManager;
        private readonly PackageInfo _packageInfo;
        /// <summary>
        /// Last MAC read; returned again when Wi-Fi connection info is unavailable.
        /// </summary>
        private String _macAddress;

        private const String APP_DEV_VERSION = "3.15";

        protected AndroidDeviceInfoBase(Activity activity, Evtero.Device.IDeviceInfo deviceInfo)
        {
            this._activity = activity;
            this._deviceInfo = deviceInfo;
            // Read once, so VersionCode and VersionName reflect this snapshot for the object's
            // lifetime.
            _packageInfo = _activity.PackageManager.GetPackageInfo(_activity.PackageName, PackageInfoFlags.MetaData);
        }

        #region PRIVATE

        private ActivityManager ActivityManager
        {
            // A null lookup result is not cached, so the lookup is retried on the next access.
            get { return _activityManager ?? (_activityManager = _activity.GetSystemService(Context.ActivityService) as ActivityManager); }
        }

        #endregion

        #region IDeviceInfo implementation

        public abstract String PlatformName { get; }

        public abstract ClientType StandaloneClientType { get; }

        public abstract ClientType SocialNetworkClientType { get; }

        public abstract ClientType ElleZoClientType { get; }

        public long AvailableDeviceFreeSpace
        {
            get
            {
                var intStorage = new StatFs(global::Android.OS.Environment.DataDirectory.Path);

                // Widened to 64 bits before multiplying so large volumes don't overflow. For
                // example, 4096 × 1,000,000 = 4,096,000,000, which exceeds the int range.
                var internalSize = (Int64)intStorage.BlockSize * (Int64)intStorage.AvailableBlocks;

                // If external storage isn't mounted, only internal space counts. Otherwise the
                // smaller value is returned, for example 2 GB internal and 8 GB card gives 2 GB.
                if (global::Android.OS.Environment.ExternalStorageState != global::Android.OS.Environment.MediaMounted)
                {
                    return internalSize;

                }

                var sdStorage = new StatFs(global::Android.OS.Environment.ExternalStorageDirectory.Path);

                var sdCardSize = (Int64)sdStorage.BlockSize * (Int64)sdStorage.AvailableBlocks;

                return Math.Min(internalSize, sdCardSize);
            }
        }

        public DeviceType HardwareDeviceType
        {
            get
            {
                var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
                // A phone type of None is taken to mean a tablet; a missing telephony service
                // falls through to Phone.
                if (telephonyManager != null && telephonyManager.PhoneType == PhoneType.None)
                {
                    return DeviceType.Tablet;
                }
                return DeviceType.Phone;
            }
        }

        public Evtero.Size ResourcesSize
        {
            get
            {
                // Fixed size, independent of the actual screen.
                const int maxWidth = 854;
                const int maxHeight = 480;
                return new Evtero.Size(maxWidth, maxHeight);
            }
        }

        public DeviceType ResourcesDeviceType
        {
            get
            {
                var versionCode = _packageInfo.VersionCode;

                // Version codes in [40000, 50000) mean a tablet build. For example, 41203 gives
                // Tablet, while 50000 or 39999 gives Phone.
                if (40000 <= versionCode && versionCode < 50000)
                {
                    return DeviceType.Tablet;
                }

                return DeviceType.Phone;
            }
        }

        public double TimeZoneOffset
        {
            get
            {
                global::Java.Util.TimeZone tz = global::Java.Util.TimeZone.Default;
                // GetOffset gives milliseconds for the current instant, including daylight saving.
                // Dividing by 3,600,000 gives hours, for example 19,800,000 ms becomes 5.5.
                return tz != null ? tz.GetOffset(new Date().Time) / (60.0f * 60.0f * 1000) : 0;
            }
        }

        public String ApplicationVersion
        {
            get { return _packageInfo.VersionName; }
        }

        public virtual String GetAdvertisingId()
        {
            return "";
        }

        public virtual Boolean IsLimitedTracking()
        {
            return false;
        }

        public String DeviceUniqueIdentifier
        {
            get { return Settings.Secure.GetString(_activity.ContentResolver, Settings.Secure.AndroidId); }
        }

        private WifiInfo ConnectionInfo
        {
            get
            {
                var wifiManager = _activity.GetSystemService(Context.WifiService) as WifiManager;
                // Null when the Wi-Fi service is unavailable, which leaves MacAddress on its
                // cached value.
                return wifiManager != null ? wifiManager.ConnectionInfo : null;
            }
        }

        public String MacAddress
        {
            get
            {
                var connInfo = ConnectionInfo;

                if (connInfo != null)
                {
                    _macAddress = connInfo.MacAddress;
                }

                return _macAddress;
            }
        }

        public String OsName
        {
            get { return "Android"; }
        }

        public String Carrier
        {
            get
            {
                TelephonyManager manager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
                // Empty string when there is no telephony service.
                return manager == null ? "" : manager.NetworkOperatorName;
            }
        }

        public String DeviceName
        {
            get { return _deviceInfo.Model; }
        }

        public String OsVersion
        {
            get { return Build.VERSION.Release; }
        }

        public String VendorId
        {
            get { return Build.Manufacturer; }
        }

        public long AvailableMemory
        {
            get
            {
                var mi = new ActivityManager.MemoryInfo();
                // GetMemoryInfo fills mi in place; AvailMem is in bytes.
                ActivityManager.GetMemoryInfo(mi);
                return mi.AvailMem;
            }
        }

        public long MemoryUsage
        {
            // Returns the injected object's total memory figure, not a usage measurement.
            get { return (long)(_deviceInfo.TotalMemory); }
        }

        public PlatformType PlatformType
        {
            get { return PlatformType.PlatformAndroidHandset; }
        }

        public int MCC
        {
            get
            {
                return GetNerworkOperatorParam(NerworkOperatorType.MCC);
            }
        }

        public int MNC
        {
            get
            {
                return GetNerworkOperatorParam(NerworkOperatorType.MNC);
            }
        }

        public string SystemArchitecture
        {
            get
            {
                return Build.CpuAbi;
            }
        }

        #endregion

        private enum NerworkOperatorType
        {
            MCC,
            MNC
        }

        /// <summary>
        /// NetworkOperator is the MCC followed by the MNC. For example, "310260" gives MCC 310 and
        /// MNC 260, and "26201" gives 262 and 1. Null or shorter than five characters returns 0,
        /// and a failed TryParse also leaves 0.
        /// </summary>
        private int GetNerworkOperatorParam(NerworkOperatorType paramType)
        {
            var manager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
            string opName = manager != null ? manager.NetworkOperator : "";

            if (opName == null || opName.Length < 5)
            {
                return 0;
            }

            int param = 0;
            switch(paramType)
            {
                case NerworkOperatorType.MCC:
                    int.TryParse(opName.Substring(0, 3), out param);
                    break;
                case NerworkOperatorType.MNC:
                    int.TryParse(opName.Substring(3, opName.Length - 3), out param);
                    break;
            }

            return param;
        }
    }
}
