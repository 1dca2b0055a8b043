// Stand-in for Android.Content.PM: the package manager of the stand-in device and the screen
// orientations an activity can ask for. The installed package is the app's build output: its
// package file is base.apk in the app's base folder, as the host keeps it.
using System;
using System.IO;
using Android.Runtime;

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
        User = 2,
        Behind = 3,
        Sensor = 4,
        Nosensor = 5,
        SensorLandscape = 6,
        SensorPortrait = 7,
        ReverseLandscape = 8,
        ReversePortrait = 9,
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Signatures = 64,
        MetaData = 128,
        Configurations = 16384,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Register("android/content/pm/PackageManager", DoNotGenerateAcw = true)]
    public class PackageManager : Java.Lang.Object
    {
        internal static readonly PackageManager Device = new PackageManager();

        /// <summary>Who installed a package: no store installed the stand-in's app (its host did).</summary>
        public string GetInstallerPackageName(string packageName) => null;

        /// <summary>The packages installed on the stand-in device: this process's alone.</summary>
        public System.Collections.Generic.IList<PackageInfo> GetInstalledPackages(int flags) =>
            new[] { GetPackageInfo(Android.App.Application.Context.PackageName, (PackageInfoFlags)flags) };

        /// <summary>The launch intent of an installed package: no other app is installed on the stand-in device, and
        /// its own app is started by the host's launcher from the manifest.</summary>
        public Android.Content.Intent GetLaunchIntentForPackage(string packageName) =>
            packageName == Android.App.Application.Context.PackageName ? new Android.Content.Intent("android.intent.action.MAIN") : null;

        /// <summary>The package installed for this process; other names are not installed.</summary>
        public PackageInfo GetPackageInfo(string packageName, [GeneratedEnum] PackageInfoFlags flags)
        {
            if (packageName != Android.App.Application.Context.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo {
                PackageName = packageName,
                ApplicationInfo = new ApplicationInfo { PackageName = packageName, SourceDir = Path.Combine(AppContext.BaseDirectory, "base.apk") },
                VersionName = (string)Android.App.ActivityThread.Manifest?.Attribute(Android.App.ActivityThread.AndroidNs + "versionName") ?? "1.0",
                VersionCode = (int?)Android.App.ActivityThread.Manifest?.Attribute(Android.App.ActivityThread.AndroidNs + "versionCode") ?? 1,
                // The host installs the build output unsigned: its package has no signing certificates.
                Signatures = new Signature[0],
            };
        }

        [Register("android/content/pm/PackageManager$NameNotFoundException", DoNotGenerateAcw = true)]
        public class NameNotFoundException : Java.Lang.Exception
        {
            public NameNotFoundException(string name) : base(name) { }
        }
    }

    [Register("android/content/pm/PackageInfo", DoNotGenerateAcw = true)]
    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public ApplicationInfo ApplicationInfo { get; set; }
        public string VersionName { get; set; }
        public int VersionCode { get; set; }
        public Signature[] Signatures { get; set; }
    }

    [Register("android/content/pm/Signature", DoNotGenerateAcw = true)]
    public class Signature : Java.Lang.Object
    {
        private readonly byte[] _certificate;

        public Signature(byte[] certificate) { _certificate = certificate; }

        public byte[] ToByteArray() => (byte[])_certificate.Clone();
    }

    [Register("android/content/pm/ApplicationInfo", DoNotGenerateAcw = true)]
    public class ApplicationInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string SourceDir { get; set; }
    }
}
