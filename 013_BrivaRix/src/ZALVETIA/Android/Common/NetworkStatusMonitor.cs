/*
 * Keeps the device's current kind of connection. It reads it from the connectivity service when
 * constructed, and again each time the nested receiver gets a connectivity-change broadcast. Only
 * the connection kind is compared, so moving from one Wi-Fi network to another raises nothing. A
 * real change updates Status at once and raises Changed later, through the thread environment's
 * MarshalAsync.
 */
using System;
using Android.Content;
using Android.Net;
using Core.Network;
using Core.Threading;

namespace ZALVETIA.Android.Common
{
    /// <summary>
    /// Reads the active network from the connectivity service, and again on each connectivity
    /// broadcast; a change is reported on the given thread.
    /// </summary>
    public class NetworkStatusMonitor : INetworkStatusMonitor
    {
        private const string ConnectivityChangeAction = "android.net.conn.CONNECTIVITY_CHANGE";

        private readonly Context _context;
        private readonly IThreadEnvironment _threadEnvironment;

        public NetworkStatusMonitor(Context context, IThreadEnvironment threadEnvironment)
        {
            _context = context;
            _threadEnvironment = threadEnvironment;
            // Status is read before the receiver is registered, so Update always has a previous
            // value to compare with.
            Status = ReadStatus();
            _context.RegisterReceiver(new ConnectivityReceiver(this), new IntentFilter(ConnectivityChangeAction));
        }

        public NetworkStatus Status { get; private set; }

        public event Action<NetworkStatus> Changed;

        private void Update()
        {
            var status = ReadStatus();
            if (status.Connection == Status.Connection)
            {
                return;
            }

            Status = status;
            // The local status is captured rather than the property. Handlers therefore get this
            // change's value even if a newer one is stored before the marshalled call runs.
            _threadEnvironment.MarshalAsync(() => Changed?.Invoke(status));
        }

        private NetworkStatus ReadStatus()
        {
            // If the service is missing, the null-conditional gives a null info, which is treated
            // as no connection, the same as no active network.
            var info = ((ConnectivityManager)_context.GetSystemService(Context.ConnectivityService))?.ActiveNetworkInfo;
            if (info == null || !info.IsConnectedOrConnecting)
            {
                return new NetworkStatus(NetworkConnection.None);
            }

            switch (info.Type)
            {
                case ConnectivityType.Wifi:
                    return new NetworkStatus(NetworkConnection.Wifi);
                case ConnectivityType.Ethernet:
                    return new NetworkStatus(NetworkConnection.Ethernet);
                // Any connected type other than Wi-Fi or Ethernet is counted as mobile.
                default:
                    return new NetworkStatus(NetworkConnection.Mobile);
            }
        }

        private sealed class ConnectivityReceiver : BroadcastReceiver
        {
            private readonly NetworkStatusMonitor _monitor;

            public ConnectivityReceiver(NetworkStatusMonitor monitor)
            {
                _monitor = monitor;
            }

            /// <summary>
            /// The broadcast's contents are ignored; the monitor reads the state again instead.
            /// </summary>
            public override void OnReceive(Context context, Intent intent)
            {
                _monitor.Update();
            }
        }
    }
}
