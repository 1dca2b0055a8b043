// Stand-in for Android.Net's ConnectivityManager and NetworkInfo: the stand-in device reaches
// the network through the host, so its active network is the host's first working interface
// (Wi-Fi if that is a wireless one, else Ethernet; the loopback one when the host has no other,
// as the stand-in servers run on this machine). Airplane mode takes it down. A change of the
// host's networks or of airplane mode is broadcast as CONNECTIVITY_CHANGE, as the system does.
using System.Linq;
using System.Net.NetworkInformation;
using Android.Content;
using Android.Runtime;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1,
        Ethernet = 9,
    }

    [Register("android/net/ConnectivityManager", DoNotGenerateAcw = true)]
    public class ConnectivityManager : Java.Lang.Object
    {
        public const string ConnectivityAction = "android.net.conn.CONNECTIVITY_CHANGE";

        internal static readonly ConnectivityManager Device = new ConnectivityManager();
        static bool airplaneMode;

        ConnectivityManager()
        {
            NetworkChange.NetworkAvailabilityChanged += (sender, e) => Broadcast();
            NetworkChange.NetworkAddressChanged += (sender, e) => Broadcast();
        }

        /// <summary>The stand-in device is on an unmetered connection.</summary>
        public bool IsActiveNetworkMetered => false;

        public NetworkInfo ActiveNetworkInfo
        {
            get {
                if (airplaneMode)
                    return null;
                var up = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.OperationalStatus == OperationalStatus.Up).ToList();
                var active = up.FirstOrDefault(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback) ?? up.FirstOrDefault();
                if (active == null)
                    return null;
                return new NetworkInfo(active.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ? ConnectivityType.Wifi : ConnectivityType.Ethernet);
            }
        }

        /// <summary>The device's airplane-mode switch (as the settings or a shell command turn it).</summary>
        public static void SetAirplaneMode(bool on)
        {
            airplaneMode = on;
            Broadcast();
        }

        static void Broadcast() => Android.App.Application.Context.SendBroadcast(new Intent(ConnectivityAction));
    }

    [Register("android/net/NetworkInfo", DoNotGenerateAcw = true)]
    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }

        public ConnectivityType Type { get; }
        public Android.Telephony.NetworkType Subtype => Android.Telephony.NetworkType.Unknown;
        public bool IsConnected => true;
        public bool IsConnectedOrConnecting => true;
        public string TypeName => Type == ConnectivityType.Wifi ? "WIFI" : "ETHERNET";
    }
}

namespace Android.Telephony
{
    /// <summary>The radio technologies a mobile network reports.</summary>
    public enum NetworkType
    {
        Unknown = 0,
        Gprs = 1,
        Edge = 2,
        Umts = 3,
        Cdma = 4,
        Evdo0 = 5,
        EvdoA = 6,
        OneXrtt = 7,
        Hsdpa = 8,
        Hsupa = 9,
        Hspa = 10,
        Iden = 11,
        EvdoB = 12,
        Lte = 13,
        Ehrpd = 14,
        Hspap = 15,
        Gsm = 16,
        TdScdma = 17,
        Iwlan = 18,
        Nr = 20,
    }
}
