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
            Assert.NotEqual(NetworkConnection.None, connected);

            try
            {
                ConnectivityManager.SetAirplaneMode(true);
                Assert.True(changes.TryTake(out var lost, TimeSpan.FromSeconds(5)));
                Assert.Equal(NetworkConnection.None, lost);
                Assert.Equal(NetworkConnection.None, monitor.Status.Connection);
            }
            finally
            {
                ConnectivityManager.SetAirplaneMode(false);
            }

            Assert.True(changes.TryTake(out var back, TimeSpan.FromSeconds(5)));
            Assert.Equal(connected, back);
        }
    }
}
