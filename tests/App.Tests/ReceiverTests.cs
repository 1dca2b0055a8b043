/*
 * Sends the install-referrer broadcast through the app context and checks that the app's receiver
 * stores the referrer string, read back through InstallReceiver.Referrer.
 */
using System;
using System.Threading;
using Android.App;
using Android.Content;
using Com.Google.Ads.Conversiontracking;
using Slots.Android.Google;

namespace App.Tests
{
    public class ReceiverTests
    {
        [Fact]
        public void InstallReferrerBroadcastReachesTheAdWordsReceiver()
        {
            // The app's receivers are found in its loaded assemblies, as the manifest declares them on a device.
            Assert.True(typeof(BroadcastReceiver).IsAssignableFrom(typeof(AppInstallBroadcastReceiver)));
            var intent = new Intent("com.android.vending.INSTALL_REFERRER");
            intent.PutExtra("referrer", "utm_source=local&utm_campaign=reminder");

            Application.Context.SendBroadcast(intent);

            var deadline = DateTime.UtcNow.AddSeconds(5);
            // Broadcasts are delivered asynchronously, so the stored referrer is polled every 20
            // ms for up to 5 s before the exact string is compared.
            while (InstallReceiver.Referrer(Application.Context) == null && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            Assert.Equal("utm_source=local&utm_campaign=reminder", InstallReceiver.Referrer(Application.Context));
        }
    }
}
