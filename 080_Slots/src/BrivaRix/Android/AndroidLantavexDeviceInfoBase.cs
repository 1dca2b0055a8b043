/*
 * Supplies Android device, OS, memory, storage and carrier details, drawn from the activity's
 * system services, Build constants and an IPlatform device-info provider. Package info is read
 * once in the constructor and the ActivityManager is looked up lazily and cached, while most other
 * values are queried again on every read. Platform names, market type and client types are left
 * abstract for subclasses, and the advertising id is a virtual hook that returns an empty string
 * by default. Reading the Apple or Google sign-in client type throws.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Telephony;
using Android.Widget;
using Android.Net.Wifi;
using Android.Provider;
using Evtero;
using Evtero.Platform;
using Slots.Common;
using Slots.Common.DeviceInfo;
using Environment = Android.OS.Environment;

namespace BrivaRix.Android
{
	public abstract class AndroidLantavexDeviceInfoBase : ILantavexDeviceInfo
	{
		private readonly Activity _activity;
		private readonly IPlatform _platform;
		private ActivityManager _activityManager;
		private readonly PackageInfo _packageInfo;

		private string _macAddress;

		protected AndroidLantavexDeviceInfoBase(Activity activity, IPlatform platform)
		{
			_activity = activity;
			_platform = platform;
			// Read once here; ApplicationVersion and ResourcesDeviceType both rely on this
			// snapshot.
			_packageInfo = _activity.PackageManager.GetPackageInfo(_activity.PackageName, PackageInfoFlags.MetaData);
		}

		public abstract string PlatformName { get; }

		public PlatformType AssetPlatformType => PlatformType;

		public string UserServicePlatform => "android";

		public abstract string MarketType { get; }

		/// <summary>
		/// The service is looked up on first use and reused afterward. It is null if the returned
		/// service is not an ActivityManager.
		/// </summary>
		private ActivityManager ActivityManager => _activityManager ?? (_activityManager = _activity.GetSystemService(Context.ActivityService) as ActivityManager);

		public long AvailableDeviceFreeSpace
		{
			get
			{
				var internalStatInfo = new StatFs(Environment.DataDirectory.Path);
				// Casting before multiplying avoids int overflow: 4096-byte blocks × 1,000,000
				// available blocks is 4,096,000,000 bytes, which is beyond the int range.
				long internalFreeSpace = (long)internalStatInfo.BlockSize * (long)internalStatInfo.AvailableBlocks;
				if (Environment.ExternalStorageState != Environment.MediaMounted)
				{
					return internalFreeSpace;
				}
				var externalStatInfo = new StatFs(Environment.ExternalStorageDirectory.Path);
				long externalFreeSpace = (long)externalStatInfo.BlockSize * (long)externalStatInfo.AvailableBlocks;
				// When external storage is mounted, the smaller of the two free-space figures is
				// reported.
				return System.Math.Min(internalFreeSpace, externalFreeSpace);
			}
		}

		public DeviceType HardwareDeviceType
		{
			get
			{
				var telephony = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
				// A device without a telephony radio counts as a tablet; if the telephony service
				// is missing, the result is phone.
				if (telephony != null && telephony.PhoneType == PhoneType.None)
				{
					return DeviceType.Tablet;
				}
				return DeviceType.Phone;
			}
		}

		public abstract ClientType StandaloneClientType { get; }

		public abstract ClientType SocialNetworkClientType { get; }

		public abstract ClientType ElleZoClientType { get; }

		public Size ResourcesSize
		{
			get { return new Size(1136, 640); }
		}

		public double TimeZoneOffset
		{
			get
			{
				var timeZone = Java.Util.TimeZone.Default;
				// The offset in milliseconds at the current instant, so including any daylight
				// saving, is converted to hours: 19,800,000 ms → 5.5. A null time zone gives 0.
				return timeZone?.GetOffset(new Java.Util.Date().Time) / 3600000.0f ?? 0;
			}
		}

		public string ApplicationVersion => _packageInfo.VersionName;

		private const string APP_DEV_VERSION = "5.57";

		public string DeviceUniqueIdentifier => Settings.Secure.GetString(_activity.ContentResolver, Settings.Secure.AndroidId);


		public ClientType AppleSignInClientType
		{
			get => throw new NotImplementedException("Apple sign in not supported on this platform");
		}

		public ClientType GoogleSignInClientType
		{
			get => throw new NotImplementedException("Google sign in not supported on this platform");
		}

		private WifiInfo ConnectionInfo
		{
			get
			{
				var wifiManager = _activity.GetSystemService(Context.WifiService) as WifiManager;
				return wifiManager?.ConnectionInfo;
			}
		}

		public string MacAddress
		{
			get
			{
				var connection = ConnectionInfo;
				if (connection != null)
				{
					// The address from any available connection replaces the cached value, so a
					// later read without Wi-Fi info returns the previous address. Before the first
					// successful read the value is null.
					_macAddress = connection.MacAddress;
				}
				return _macAddress;
			}
		}

		public string OsName => "Android";

		public string DeviceName => Build.Device;

		public string DeviceModel => _platform.DeviceInfo.Model;

		public string Manufacturer => _platform.DeviceInfo.Manufacturer;

		public string OsVersion => Build.VERSION.Release;

		public string VendorId => Build.Manufacturer;

		public long RamTotal => (long)_platform.DeviceInfo.TotalMemory;

		public long RamAvailable
		{
			get
			{
				var memInfo = new ActivityManager.MemoryInfo();
				ActivityManager.GetMemoryInfo(memInfo);
				return memInfo.AvailMem;
			}
		}

		public long RamUsageByApp
		{
			get
			{
				var memInfo = new Debug.MemoryInfo();
				Debug.GetMemoryInfo(memInfo);
				// Memory figures are in kilobytes; on API 19 and later, private clean pages are
				// added to the dirty ones.
				long memoryUsageInKB = memInfo.TotalPrivateDirty;

				if ((int)Build.VERSION.SdkInt >= 19)
				{
					memoryUsageInKB += memInfo.TotalPrivateClean;
				}

				// Converts kilobytes to bytes, for example 50,000 KB → 51,200,000 bytes.
				return memoryUsageInKB * 1024;
			}
		}

		public PlatformType PlatformType => PlatformType.Android;

		public DeviceType ResourcesDeviceType
		{
			get
			{
				// Version codes from 40000 up to but not including 50000 select tablet resources:
				// 45000 → Tablet, 50000 → Phone.
				if (40000 <= _packageInfo.VersionCode && _packageInfo.VersionCode < 50000)
				{
					return DeviceType.Tablet;
				}
				return DeviceType.Phone;
			}
		}

		public virtual string GetAdvertisingId()
		{
			return "";
		}

		public virtual bool IsLimitedTracking()
		{
			return false;
		}

		public uint TrackingAuthorizationStatus => 0u;

		public string Carrier
		{
			get
			{
				var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
				return telephonyManager == null ? "" : telephonyManager.NetworkOperatorName;
			}
		}

		private enum NerworkOperatorType
		{
			MCC,
			MNC
		}

		public int MNC => GetNerworkOperatorParam(NerworkOperatorType.MNC);

		public int MCC => GetNerworkOperatorParam(NerworkOperatorType.MCC);

		public string SystemArchitecture => Build.CpuAbi;

		public string Idfa => "";

		public string Idfv => VendorId;

		/// <summary>
		/// Gaid goes through the virtual GetAdvertisingId, so a subclass that overrides that method
		/// changes Gaid too.
		/// </summary>
		public string Gaid => GetAdvertisingId();

		public bool IsPortraitOrientationSupported => true;

		private int GetNerworkOperatorParam(NerworkOperatorType paramType)
		{
			var telephonyManager = _activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
			var networkOperator = telephonyManager != null ? telephonyManager.NetworkOperator : "";
			// An operator string shorter than five characters cannot hold a three-digit MCC plus
			// an MNC, so both values report 0.
			if (networkOperator == null || networkOperator.Length < 5)
			{
				return 0;
			}

			int result = 0;
			switch (paramType)
			{
				case NerworkOperatorType.MCC:
					// The first three characters are the MCC and the rest the MNC: "310260" → MCC
					// 310, MNC 260. A non-numeric part leaves result at 0.
					Int32.TryParse(networkOperator.Substring(0, 3), out result);
					break;
				case NerworkOperatorType.MNC:
					Int32.TryParse(networkOperator.Substring(3, networkOperator.Length - 3), out result);
					break;
			}
			return result;
		}
	}
}
