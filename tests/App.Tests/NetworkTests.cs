/*
 * Checks the device's network and proxy monitors by switching airplane mode on and off and waiting
 * for their Changed events. InlineThread runs each marshalled action at once, so events are raised
 * on whichever thread the monitor uses, and BlockingCollections let the test wait for them with
 * timeouts. Finally blocks turn airplane mode back off and restore the proxy host property.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Android.App;
using Android.Net;
using Core.Network;
using Core.Threading;
using ZALVETIA.Android.Common;

namespace App.Tests
{
    public class NetworkTests
    {
        /// <summary>
        /// Runs the action on the calling thread instead of switching to another thread.
        /// </summary>
        private sealed class InlineThread : IThreadEnvironment
        {
            public void MarshalAsync(Action action) => action();
        }

        [Fact]
        public void NetworkMonitorReportsTheConnectionLostAndBack()
        {
            var monitor = new NetworkStatusMonitor(Application.Context, new InlineThread());
            var changes = new BlockingCollection<NetworkConnection>();
            monitor.Changed += status => changes.Add(status.Connection);
            var connected = monitor.Status.Connection;
            // The device must already be connected, or losing and regaining the connection cannot
            // be observed.
            Assert.NotEqual(NetworkConnection.None, connected);

            try
            {
                ConnectivityManager.SetAirplaneMode(true);
                // Expects the loss to be reported within 5 seconds and the Status property to
                // match it.
                Assert.True(changes.TryTake(out var lost, TimeSpan.FromSeconds(5)));
                Assert.Equal(NetworkConnection.None, lost);
                Assert.Equal(NetworkConnection.None, monitor.Status.Connection);
            }
            finally
            {
                ConnectivityManager.SetAirplaneMode(false);
            }

            // After airplane mode is off, the connection reported should be the same kind as
            // before the test.
            Assert.True(changes.TryTake(out var back, TimeSpan.FromSeconds(5)));
            Assert.Equal(connected, back);
        }

        [Fact]
        public void ProxyMonitorRereadsTheDeviceProxyWhenTheNetworkChanges()
        {
            var thread = new InlineThread();
            var network = new NetworkStatusMonitor(Application.Context, thread);
            // Saves the current proxy host so the finally block can put it back.
            var before = Java.Lang.JavaSystem.GetProperty("http.proxyHost");
            var proxy = new ProxyStatusMonitor(Application.Context, thread, network);
            var changes = new BlockingCollection<ProxyStatus>();
            proxy.Changed += changes.Add;

            try
            {
                // Set before the network change, so the reread that the change triggers sees these
                // values.
                Java.Lang.JavaSystem.SetProperty("http.proxyHost", "10.0.2.2");
                Java.Lang.JavaSystem.SetProperty("http.proxyPort", "3128");
                ConnectivityManager.SetAirplaneMode(true);
                Assert.True(changes.TryTake(out var changed, TimeSpan.FromSeconds(5)));
                Assert.Equal("10.0.2.2", changed.Host);
                // The port string "3128" is reported as the integer 3128.
                Assert.Equal(3128, changed.Port);
                Assert.Equal("10.0.2.2", proxy.Status.Host);
            }
            finally
            {
                Java.Lang.JavaSystem.SetProperty("http.proxyHost", before);
                ConnectivityManager.SetAirplaneMode(false);
            }
        }
    }
}
