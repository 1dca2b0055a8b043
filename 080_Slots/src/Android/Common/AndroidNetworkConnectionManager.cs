/*
 * Reports the current network as a short label. It returns "Wi-Fi" when the network monitor says
 * the connection is Wi-Fi. Otherwise it maps the active network's subtype to a mobile generation
 * from "2G" to "5G". An empty string means there is no usable active network or the subtype is not
 * in the mapped list.
 */
using Android.Content;
using Android.Net;
using Core.Network;
using Slots.Common.Analytics.Network;
using XLog;

namespace Slots.Android.Common
{
    public class AndroidNetworkConnectionManager : IPlatformNetworkConnectionManager
    {
        private static readonly Logger Log = LogManager.Default.GetLogger(nameof(AndroidNetworkConnectionManager));
        
        private readonly Context _context;
        private readonly INetworkStatusMonitor _networkMonitor;
        
        private const string NetworkType_Wifi = "Wi-Fi";
        private const string NetworkType_2G = "2G";
        private const string NetworkType_3G = "3G";
        private const string NetworkType_4G = "4G";
        private const string NetworkType_5G = "5G";
        
        public AndroidNetworkConnectionManager(Context context, INetworkStatusMonitor networkMonitor)
        {
            _context = context;
            _networkMonitor = networkMonitor;
        }

        public string GetNetworkType()
        {
            // The network monitor decides Wi-Fi first, so the connectivity manager is only queried
            // for connections that are not Wi-Fi.
            if (_networkMonitor.Status.Connection == NetworkConnection.Wifi)
            {
                return NetworkType_Wifi;
            }

            // The null-conditional access means a missing connectivity service gives null info,
            // which falls through to the empty result below.
            var info = ((ConnectivityManager) _context.GetSystemService(Context.ConnectivityService))?.ActiveNetworkInfo;
            if (info == null || !info.IsConnectedOrConnecting)
            {
                Log.Info($"Can't get activeNetworkInfo({(info == null ? "is null" : "is not null")}).");
                // Unknown is reported as an empty string, not null, the same as for an unmapped
                // subtype.
                return "";
            }
            
            Log.Info("NetworkType =" + info.Subtype);
            return GetNetworkGeneration(info.Subtype);
        }

        public string GetNetworkGeneration(global::Android.Telephony.NetworkType type)
        {
            // Example: Hspap maps to "3G", Lte to "4G" and Nr to "5G". Any subtype not listed,
            // including an unknown one, gives an empty string.
            switch (type)
            {
                case global::Android.Telephony.NetworkType.Cdma:
                case global::Android.Telephony.NetworkType.Edge:
                case global::Android.Telephony.NetworkType.Gprs:
                case global::Android.Telephony.NetworkType.Iden:
                case global::Android.Telephony.NetworkType.OneXrtt:
                {
                    return NetworkType_2G;
                }
                case global::Android.Telephony.NetworkType.Ehrpd:
                case global::Android.Telephony.NetworkType.Evdo0:
                case global::Android.Telephony.NetworkType.EvdoA:
                case global::Android.Telephony.NetworkType.EvdoB:
                case global::Android.Telephony.NetworkType.Hsdpa:
                case global::Android.Telephony.NetworkType.Hspa:
                case global::Android.Telephony.NetworkType.Hspap:
                case global::Android.Telephony.NetworkType.Hsupa:
                case global::Android.Telephony.NetworkType.Umts:
                {
                    return NetworkType_3G;
                }
                case global::Android.Telephony.NetworkType.Lte:
                {
                    return NetworkType_4G;
                }
                case global::Android.Telephony.NetworkType.Nr:
                {
                    return NetworkType_5G;
                }
                default:
                {
                    return "";
                }
            }
        }
    }
}
