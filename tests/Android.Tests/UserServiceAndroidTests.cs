/*
 * Builds the Android authentication context provider from device sources plus a fixed device GUID
 * and a logger that keeps error messages. It then checks each field of the returned context
 * against the device's own values. An empty error list shows that no source logged an error while
 * gathering.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using Android.Provider;
using ClientLibraries.Common.Logger;
using UserService.Android;
using UserService.Authentication;
using UserService.Authentication.Android;

namespace Android.Tests
{
    public class UserServiceAndroidTests
    {
        /// <summary>
        /// A fixed GUID makes the context's Guid field predictable.
        /// </summary>
        sealed class FixedDeviceGuid : IDeviceGuidProvider
        {
            public string GetDeviceGuid() => "device-guid";
        }

        sealed class ListLogger : ILogger
        {
            public readonly List<string> Errors = new List<string>();
            /// <summary>
            /// Only errors are kept; messages at other levels are dropped.
            /// </summary>
            public void Log(LogLevel logLevel, string message) { if (logLevel == LogLevel.Error) Errors.Add(message); }
        }

        [Fact]
        public async Task AuthenticationContextCarriesDeviceInfoAndAdvertisingIdOfTheDevice()
        {
            var logger = new ListLogger();
            var provider = new AndroidAuthenticationContextProvider(new FixedDeviceGuid(), new DeviceInfoProvider(),
                new AdvertisingIdProvider(new Activity()), logger);

            var context = await provider.GetAuthenticationContextAsync();

            Assert.Empty(logger.Errors);
            // The Android id must match what the system's secure settings report for this device.
            Assert.Equal(Settings.Secure.GetString(Application.Context.ContentResolver, Settings.Secure.AndroidId), context.AndroidId);
            Assert.False(string.IsNullOrEmpty(context.AndroidId));
            // The advertising id must parse as a GUID, not merely be non-empty.
            Assert.True(Guid.TryParse(context.IdForAdvertiser, out _));
            Assert.Equal("Android", context.OsName);
            Assert.Equal(Build.Manufacturer, context.DeviceManufacturerName);
            // The model is reported without its manufacturer prefix.
            Assert.Equal(Build.Model.Substring(Build.Manufacturer.Length + 1), context.DeviceModelName);
            Assert.Equal(System.Environment.MachineName, context.DeviceName);
            // These expectations assume the test device is on Wi-Fi and reports an empty carrier
            // name.
            Assert.True(context.Wifi);
            Assert.Equal("", context.Carrier);
            Assert.Null(context.OpenUdid);
            Assert.Equal("device-guid", context.Guid);
        }
    }
}
